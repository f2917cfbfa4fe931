// Stand-in for HighlightPlus.HighlightProfile: a highlight settings asset, loaded by reference into a HighlightEffect.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightProfile : ScriptableObject
    {
    }
}
