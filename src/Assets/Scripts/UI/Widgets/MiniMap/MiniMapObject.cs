/*
 * Adds a GameObject to the UI service's minimap list while it is enabled and removes it when
 * disabled, unless services are shutting down. Objects whose Shape is None never register, and the
 * marker drawer reads Shape, Size and DefaultColor.
 */
using UnityEngine;
using Assets.Scripts.Service;

namespace Assets.Scripts.UI.Widgets.MiniMap
{
    [DisallowMultipleComponent]
    public class MiniMapObject : MonoBehaviour
    {
        public MiniMapDisplay.Shape Shape;
        public float Size = 1f;
        public Color DefaultColor = Color.white;

        protected virtual void OnEnable()
        {
            if (Shape != MiniMapDisplay.Shape.None)
            {
                Services.UI.AddMiniMapObject(this);
            }
        }

        protected virtual void OnDisable()
        {
            if (Shape != MiniMapDisplay.Shape.None && !Services.IsShuttingDown)
            {
                Services.UI.RemoveMiniMapObject(this);
            }
        }
    }
}
