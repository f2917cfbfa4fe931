/*
 * Keeps a flying flock member's animation and ground routing in step with its flight state. Awake
 * looks up the FlockMemberComponent and subscribes to its state changes, which set IsFlying and
 * the walk-style animator parameter. Update runs base routing only while IsFlying is false.
 * LandInLandingSpot waits on that same flag.
 */
using Assets.Scripts.Components.Grouping;
using System.Collections;
using UnityEngine;

namespace Assets.Scripts.Components
{
    public class FlyerRoutingComponent : RoutingComponent
    {
        static int kWalkStyleFlying = 2;

        public bool IsFlying { get; private set; }

        public FlockMemberComponent FlockComp { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            FlockComp = GetComponent<FlockMemberComponent>();
            FlockComp.StateChangeHander += OnFlightStateChange;
        }

        private void OnFlightStateChange(FlockMemberComponent.FlightState newState)
        {
            switch(newState)
            {
                case FlockMemberComponent.FlightState.Landed:
                    IsFlying = false;
                    mAnimator.SetInteger(kWalkStyleParamName, 0);
                    break;
                case FlockMemberComponent.FlightState.Flying:
                case FlockMemberComponent.FlightState.Landing:
                    mAnimator.SetInteger(kWalkStyleParamName, kWalkStyleFlying);
                    IsFlying = true;
                    break;
            }
        }

        /// <summary>
        /// The coroutine ends at once if TryLandNearby fails. Otherwise it yields each frame until
        /// a Landed state change clears IsFlying.
        /// </summary>
        public IEnumerator LandInLandingSpot()
        {
            if (FlockComp.TryLandNearby())
            {
                while (IsFlying)
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// While flying, the base routing update is skipped entirely.
        /// </summary>
        public override void Update()
        {
            if (!IsFlying)
            {
                base.Update();
            }
        }
    }
}
