// Stand-in for ModelShark.TooltipStyle (ProTips): names a kind of tooltip; TooltipManager keeps one Tooltip per style.
using UnityEngine;

namespace ModelShark
{
    public class TooltipStyle : MonoBehaviour
    {
    }
}
