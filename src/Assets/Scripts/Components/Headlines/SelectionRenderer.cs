/*
 * Common contract for selection visuals: a footprint size, and a colour with a focus flag.
 */
using UnityEngine;

namespace Assets.Scripts.Components.Headlines
{
    public abstract class SelectionRenderer : MonoBehaviour
    {
        public abstract void SetSize(Vector2 size);
        public abstract void SetColorAndSprite(Color color, bool isFocus);
    }
}
