/*
 * A step that finishes a set delay after a chosen global event fires. It starts listening only
 * once its dialog is closed, stores the unscaled time of the matching event, and stops listening
 * on teardown.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.Scripts.UI.Widgets;
using UnityEngine.UI;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;

namespace Assets.Scripts.UI.Tutorial
{
    public class Tutorial_AdvanceOnEventTrigger : TutorialStep, IGlobalEventHandler
    {
        public float DelayBeforeAdvance = 1;
        public GlobalEventType EventToAdvance;
        /// <summary>
        /// MaxValue means the event has not been seen, which keeps CanAdvance false.
        /// </summary>
        private float mEventTriggeredTime = float.MaxValue;

        public override bool CanAdvance(TutorialManager manager)
        {
            // Example: an event at 10s with a 1s delay advances once unscaled time passes 11s.
            return Time.unscaledTime - DelayBeforeAdvance > mEventTriggeredTime;
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == EventToAdvance)
            {
                mEventTriggeredTime = Time.unscaledTime;
            }
        }

        public override void SetUp(TutorialManager manager)
        {
            base.SetUp(manager);
            // Reset so that a reused step waits for a new event.
            mEventTriggeredTime = float.MaxValue;
        }

        public override void OnDialogClosed()
        {
            Services.EventsManager.AddListener(EventToAdvance, this.gameObject);
        }

        public override void TearDown(TutorialManager manager)
        {
            Services.EventsManager.RemoveListener(EventToAdvance, gameObject.GetInstanceID());
            base.TearDown(manager);
        }
    }
}
