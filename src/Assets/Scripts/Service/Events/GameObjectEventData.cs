/*
 * Event payload carrying the game object that raised an event, read-only after construction; the
 * base event data is built with a null event system.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Service.Events
{
    public class GameObjectEventData : BaseEventData
    {
        private GameObject mGameObject;

        public GameObject TriggeringGameObject { get { return mGameObject; } }

        public GameObjectEventData(GameObject gameObject) : base(null)
        {
            mGameObject = gameObject;
        }
    }
}
