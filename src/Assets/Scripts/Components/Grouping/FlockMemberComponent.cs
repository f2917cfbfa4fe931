/*
 * Drives one flock member as a per-frame state machine over Flying, Landing and Landed. While
 * flying, each frame counts soar time and checks whether the waypoint is reached; on arrival it
 * picks a new random mode through Wander and SetRandomMode. It then turns and moves toward the
 * waypoint, with optional raycast avoidance and a pitch correction on the child model. Waypoints
 * are random points in a box around the flock tracker's RoamCenter, or around the bird itself when
 * no tracker is set. Landing starts from TryLandNearby, which reserves a slot, or from
 * LandAtExactPosition; AdjustForLanding steers in and calls Land, and TakeOff returns to Flying
 * and releases the slot.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using System;
using UnityEngine;

namespace Assets.Scripts.Components.Grouping
{
    // Individual bird agent data/functionality
    public class FlockMemberComponent : MonoBehaviour
    {
        /// <summary>
        /// The numeric order matters: IsInAir treats any value above Landing as airborne, which
        /// among these three is only Flying.
        /// </summary>
        public enum FlightState
        {
            Landed = 0,
            Landing = 1,
            Flying = 2
        }
        /// <summary>
        /// Callback signature for StateChangeHander; it receives the new state after each
        /// assignment to CurrentState.
        /// </summary>
        public delegate void OnFlightStateChange(FlightState newState);

        #region Variables

        /// <summary>
        /// Child visual whose forward and right axes aim the avoidance rays, and whose local pitch
        /// LimitRotationOfModel adjusts apart from the body transform.
        /// </summary>
        [SerializeField]
        private GameObject m_Model;

        /// <summary>
        /// Added to every landing target position, whether it comes from a reserved slot or from
        /// LandAtExactPosition.
        /// </summary>
        public Vector3 LandingPosOffset;
        public float MinFlightSpeed = 5;
        public float MaxFlightSpeed = 10;
        public float FlightAcceleration = 2.5f;
        /// <summary>
        /// Base reach radius for the current waypoint; CheckForDistanceToWaypoint widens it by the
        /// seconds spent without reaching it.
        /// </summary>
        public float WaypointDistanceConsideredReached = 5;
        /// <summary>
        /// Longest time spent soaring before SoarTimeLimit forces a flap; zero or less turns the
        /// limit off.
        /// </summary>
        public float MaxSoarTimeSeconds;
        [Tooltip("How often soar is initiated 1 = always 0 = never")]
        [Range(0f, 1f)]
        public float SoarFrequency = 0.1f;
        [Tooltip("How often dive 1 = always 0 = never")]
        [Range(0f, 1f)]
        public float DiveFrequency = 0.5f;
        /// <summary>
        /// How far Dive lowers a waypoint; Dive looks for ground under the point one unit further
        /// than this.
        /// </summary>
        public float DiveDepth = 4;
        /// <summary>
        /// Range for the random turn rate picked by Wander; the rate multiplies Time.deltaTime in
        /// the Slerp toward the waypoint and also scales avoidance turns.
        /// </summary>
        public float MinDamping = 1.00f;
        public float MaxDamping = 2.00f;
        //speed at which the model is animated (next to no visual effect if transform it attached to is moved)
        public float MinAnimSpeed = 0.5f;
        public float MaxAnimSpeed = 2.0f;
        /// <summary>
        /// FlyFlat and SoarFlat let LimitRotationOfModel level the model while climbing in the
        /// matching mode.
        /// </summary>
        public bool FlyFlat = true;
        public bool SoarFlat = true;

        /// <summary>
        /// Half-extents of the random box around the roam centre that GetRandomWaypoint picks from.
        /// </summary>
        [Header("Wandering Params")]
        public float WanderMaxWidth = 3;
        public float WanderMaxHeight = 3;
        public float WanderMaxLength = -1;

        [Header("Avoidance")]
        public bool ShouldAvoidLeftRight = false;
        /// <summary>
        /// Upper bound of the random wait between avoidance checks; each wait is a uniform fraction
        /// of it.
        /// </summary>
        public float MaxSecsBetweenAvoidanceChecks = 2.0f;
        [Tooltip("How much a bird will react to avoid collision left and right. only applicable if ShouldAvoidLeftRight is true")]
        public int AvoidHorizontalForce = 1000;
        /// <summary>
        /// The vertical checks run inside DoAvoidance, so they only happen when
        /// ShouldAvoidLeftRight is also set; the below flag also lifts random waypoints above
        /// ground.
        /// </summary>
        public bool ShouldAvoidCollidersBelow = false;
        public bool ShouldAvoidCollidersAbove = false;
        public int AvoidVerticalForce = 300;
        /// <summary>
        /// Range for the ray length picked on each InitAvoidanceValues call.
        /// </summary>
        public float CheckAvoidDistanceMin = 4.5f;
        public float CheckAvoidDistanceMax = 5.5f;
        public LayerMask AvoidanceMask = 0;

        public OnFlightStateChange StateChangeHander;

        /// <summary>
        /// Seconds spent chasing the current waypoint without reaching it, added to the reach
        /// radius so that it keeps growing until the bird counts as arrived.
        /// </summary>
        private float mStuckCounter = 0;
        /// <summary>
        /// Soaring time accumulated by SoarTimeLimit; reset only when the limit triggers.
        /// </summary>
        private float mTimeSpentSoaring = 0;
        [SerializeField,ReadOnly]
        private Vector3 mWayPoint;
        /// <summary>
        /// mTargetSpeed is the speed that mCurrentSpeed eases toward each frame; mDamping is the
        /// current turn rate.
        /// </summary>
        private float mTargetSpeed;
        private float mCurrentSpeed;
        private float mDamping;
        /// <summary>
        /// Side offset and length of the avoidance rays, both randomized by InitAvoidanceValues.
        /// </summary>
        private float mAvoidValue;
        private float mAvoidDistance;

        /// <summary>
        /// Starts true so the first SetRandomMode always flaps; Dive and TakeOff set it and Flap
        /// clears it.
        /// </summary>
        private bool mHasRecentlyDived = true;
        /// <summary>
        /// Whether the bird is in soar mode; Soar sets it and Flap clears it.
        /// </summary>
        private bool mIsSoaring = true;

        private FlightState mCurrentState = FlightState.Flying;

        /// <summary>
        /// Landing data set by TryLandNearby or LandAtExactPosition and read each frame by
        /// AdjustForLanding; mLandingObject and mLandingSlot are only set when a slot was reserved.
        /// </summary>
        private LandingSlotComponent.LandingTuning mLandingTuning;
        private Service.Persistence.GameObjectRef mLandingObject;
        private SlotComponent.SlotName mLandingSlot;
        private Vector3 mLandingWorldLocation;

        public bool IsLandingOrLanded
        {
            get
            {
                return (CurrentState == FlightState.Landing || CurrentState == FlightState.Landed);
            }
        }

        public bool IsInAir
        {
            get
            {
                return CurrentState > FlightState.Landing;
            }
        }

        public Vector3 WayPoint
        {
            get { return mWayPoint; }
            // A height below -0.5 is logged but still assigned.
            private set
            {
                if(value.y < -0.5)
                {
                    Debug.Log(name + " is trying to fly underground to " + value, gameObject);
                }
                mWayPoint = value;
            }
        }
        /// <summary>
        /// Set by SetFlock; supplies RoamCenter for waypoints and is told when this bird is
        /// destroyed.
        /// </summary>
        FlockTrackerComponent mFlockTracker = null;
        private float mAnimationSpeed;
        /// <summary>
        /// Time.time at or after which the next avoidance check may run.
        /// </summary>
        private float mNextCheckAvoidanceTime;
        /// <summary>
        /// Cleared during the landing approach and set again by TakeOff's delayed
        /// TurnOnAvoidanceIfInFlight.
        /// </summary>
        private bool mCanCheckAvoidance = true;

        /// <summary>
        /// Resolves the stored reference to the landing object; null when no slot is reserved.
        /// </summary>
        public GameObject LandingObject
        {
            get 
            {
                if (mLandingObject == null)
                {
                    return null;
                }

                return mLandingObject.Get();
            }
        }

        public SlotComponent.SlotName LandingSlot
        {
            get { return mLandingSlot; }
        }

        public FlightState CurrentState
        {
            get
            {
                return mCurrentState;
            }
            // Invokes StateChangeHander on every assignment, including one that sets the same
            // state again.
            set
            {
                mCurrentState = value;

                StateChangeHander?.Invoke(mCurrentState);
            }
        }
        #endregion


        /// <summary>
        /// Each enable restarts in flight with a fresh speed and turn rate; the waypoint is set
        /// here because Wander(0) queues SetRandomMode through Invoke rather than calling it
        /// directly.
        /// </summary>
        private void OnEnable()
        {
            CurrentState = FlightState.Flying;
            Wander(0);
            WayPoint = GetRandomWaypoint();
            InitAvoidanceValues();
        }

        /// <summary>
        /// Frees any reserved slot, except while the services report shutdown.
        /// </summary>
        private void OnDisable()
        {
            if (!Services.IsShuttingDown)
            {
                ReleaseLandingSpot();
            }
        }

        private void OnDestroy()
        {
            if (mFlockTracker != null)
            {
                mFlockTracker.RemoveFromFlock(this);
            }
        }

        /// <summary>
        /// Picks a new waypoint at once so that it is measured from the tracker's RoamCenter
        /// instead of the bird's position.
        /// </summary>
        public void SetFlock(FlockTrackerComponent controller)
        {
            mFlockTracker = controller;
            WayPoint = GetRandomWaypoint();
        }


        /// <summary>
        /// Does nothing while game speed is Paused. In Landing, FlyTowardsWaypoint runs before
        /// AdjustForLanding, so the bird steers toward the waypoint that AdjustForLanding sets from
        /// the next frame on.
        /// </summary>
        public void Update()
        {
            if(Services.DateTime.CurrentGameSpeed == DateTimeService.GameSpeed.Paused)
            {
                //if game is not playing. stop being birds for a sec
                return;
            }

            switch (mCurrentState)
            {
                case FlightState.Flying:
                    {
                        SoarTimeLimit();
                        CheckForDistanceToWaypoint();
                        FlyTowardsWaypoint();
                        break;
                    }

                case FlightState.Landing:
                    {
                        FlyTowardsWaypoint();
                        AdjustForLanding();
                        break;
                    }

                case FlightState.Landed:
                    {
                        break;
                    }
            }
        }
        /// <summary>
        /// Called from OnEnable; when the minimum and maximum distance are equal, the random pick
        /// is skipped.
        /// </summary>
        public void InitAvoidanceValues()
        {
            mAvoidValue = UnityEngine.Random.Range(0.3f, 0.1f);
            mAvoidDistance = CheckAvoidDistanceMax == CheckAvoidDistanceMin ? CheckAvoidDistanceMin : UnityEngine.Random.Range(CheckAvoidDistanceMin, CheckAvoidDistanceMax);
        }


        /// <summary>
        /// Only runs with the limit enabled and while soaring; once soaring time passes
        /// MaxSoarTimeSeconds, Flap switches back to flapping with a new waypoint.
        /// </summary>
        public void SoarTimeLimit()
        {
            if (mIsSoaring && MaxSoarTimeSeconds > 0)
            {
                if (mTimeSpentSoaring > MaxSoarTimeSeconds)
                {
                    Flap();
                    mTimeSpentSoaring = 0;
                }
                else
                {
                    mTimeSpentSoaring += Time.deltaTime;
                }
            }
        }
        /// <summary>
        /// Arrival resets the counter and calls Wander for a new mode. Example: with a reach radius
        /// of 5, a bird 7 units away after 2.5 seconds counts as arrived, since 7 &lt; 7.5.
        /// </summary>
        public void CheckForDistanceToWaypoint()
        {
            if (!IsLandingOrLanded && (transform.position - WayPoint).magnitude < (WaypointDistanceConsideredReached + mStuckCounter))
            {
                // Waypoint reached. Get on a new one
                Wander(0);
                mStuckCounter = 0;
                return;
            }

            // The counter only grows in flight; landing or landed keeps it at zero.
            if (!IsLandingOrLanded)
            {
                mStuckCounter += Time.deltaTime;
            }
            else
            {
                mStuckCounter = 0;
            }
        }

        /// <summary>
        /// Turns, moves and optionally avoids, once per frame in both Flying and Landing.
        /// </summary>
        private void FlyTowardsWaypoint()
        {
            // Turn towards waypoint
            Vector3 direction = WayPoint - transform.position;

            // A zero direction is skipped because LookRotation has no rotation to give for it.
            if (mTargetSpeed > -1 && direction != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(direction);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * mDamping);
            }

            // Adjust speed
            mCurrentSpeed = Mathf.Lerp(mCurrentSpeed, mTargetSpeed, Time.deltaTime * FlightAcceleration);
            // Moves along the body's forward at the eased speed set just above. Example: from 0
            // toward 10 with acceleration 2.5 and a 0.02 s frame, speed becomes 0.5 this frame, so
            // the bird moves 0.01 units.
            transform.position += transform.forward * mCurrentSpeed * Time.deltaTime;

            if (mCanCheckAvoidance && ShouldAvoidLeftRight)
            {
                float currTime = Time.time;
                // Each check schedules the next after a random fraction of
                // MaxSecsBetweenAvoidanceChecks, which spreads checks over random times.
                if (currTime >= mNextCheckAvoidanceTime)
                {
                    mNextCheckAvoidanceTime = currTime + UnityEngine.Random.value * MaxSecsBetweenAvoidanceChecks;
                    DoAvoidance();
                }
            }

            LimitRotationOfModel();
        }

        /// <summary>
        /// Casts from the body along the model's forward, tilted first right and then left; a hit
        /// on one side yaws the body the other way. Vertical rays then pitch and shift the body
        /// away from colliders below or, when nothing is below, above. All changes build on one
        /// Euler vector, so a vertical step keeps the yaw change just made. Returns whether any
        /// avoidance was applied.
        /// </summary>
        private bool DoAvoidance()
        {
            RaycastHit hit = new RaycastHit();

            Vector3 forward = m_Model.transform.forward;
            bool avoid = false;
            Quaternion newRot = Quaternion.identity;
            Vector3 newRotEulerAngle = Vector3.zero;
            Vector3 newPos = Vector3.zero;

            newPos = transform.position;
            newRot = transform.rotation;
            newRotEulerAngle = transform.rotation.eulerAngles;

            if (Physics.Raycast(transform.position, forward + (m_Model.transform.right * mAvoidValue), out hit, mAvoidDistance, AvoidanceMask))
            {
                // A hit on the right lowers yaw, turning left.
                newRotEulerAngle.y -= AvoidHorizontalForce * Time.deltaTime * mDamping;
                newRot.eulerAngles = newRotEulerAngle;

                transform.rotation = newRot;

                avoid = true;
            }
            else if (Physics.Raycast(transform.position, forward + (m_Model.transform.right * -mAvoidValue), out hit, mAvoidDistance, AvoidanceMask))
            {
                newRotEulerAngle.y += AvoidHorizontalForce * Time.deltaTime * mDamping;
                newRot.eulerAngles = newRotEulerAngle;

                transform.rotation = newRot;

                avoid = true;
            }

            // On a ground hit, lowering x pitches the nose up, and the body is also lifted, for
            // example 300 × 0.02 × 0.01 = 0.06 units.
            if (ShouldAvoidCollidersBelow && !IsLandingOrLanded && Physics.Raycast(transform.position, Vector3.down, out hit, mAvoidDistance, AvoidanceMask))
            {
                newRotEulerAngle.x -= AvoidVerticalForce * Time.deltaTime * mDamping;
                newRot.eulerAngles = newRotEulerAngle;

                transform.rotation = newRot;

                newPos.y += AvoidVerticalForce * Time.deltaTime * 0.01f;

                transform.position = newPos;

                avoid = true;
            }
            else if (ShouldAvoidCollidersAbove && !IsLandingOrLanded && Physics.Raycast(transform.position, Vector3.up, out hit, mAvoidDistance, AvoidanceMask))
            {
                newRotEulerAngle.x += AvoidVerticalForce * Time.deltaTime * mDamping;
                newRot.eulerAngles = newRotEulerAngle;

                transform.rotation = newRot;

                newPos.y -= AvoidVerticalForce * Time.deltaTime * 0.01f;

                transform.position = newPos;

                avoid = true;
            }
            return avoid;
        }

        /// <summary>
        /// Smoothly adjusts only the model's local pitch, at 1.75 times deltaTime per frame. The
        /// condition groups as (flat mode and waypoint above) or landing/landed. In that case the
        /// model pitch heads to the negative of the body pitch, cancelling the tilt so the model
        /// looks level; otherwise it heads to zero and follows the body. LerpAngle handles the
        /// 0–360 wrap of Euler angles.
        /// </summary>
        private void LimitRotationOfModel()
        {
            Quaternion newRot = Quaternion.identity;
            Vector3 newRotEulerAngle = Vector3.zero;

            newRot = m_Model.transform.localRotation;
            newRotEulerAngle = newRot.eulerAngles;

            // If your flight state is SOARING or FLYING, but you are gaining altitude, act as if you are landing
            // If your flight state is LANDING or LANDED, let your model lean aka,  Act as if you are landing
            if (((mIsSoaring && SoarFlat) || (FlyFlat && !mIsSoaring))
                && WayPoint.y > transform.position.y
                || (IsLandingOrLanded))
            {
                newRotEulerAngle.x = Mathf.LerpAngle(m_Model.transform.localEulerAngles.x, -transform.localEulerAngles.x, Time.deltaTime * 1.75f);

                newRot.eulerAngles = newRotEulerAngle;
                m_Model.transform.localRotation = newRot;
            }
            else
            {
                newRotEulerAngle.x = Mathf.LerpAngle(m_Model.transform.localEulerAngles.x, 0, Time.deltaTime * 1.75f);

                newRot.eulerAngles = newRotEulerAngle;
                m_Model.transform.localRotation = newRot;
            }

        }

        #region flight state

        /// <summary>
        /// No effect while landing or landed. Otherwise picks a new turn rate and target speed,
        /// then calls SetRandomMode after the given delay in seconds.
        /// </summary>
        public void Wander(float delay)
        {
            if(IsLandingOrLanded)
            {
                return;
            }

            mDamping = UnityEngine.Random.Range(MinDamping, MaxDamping);
            //how fast bird flies
            mTargetSpeed = UnityEngine.Random.Range(MinFlightSpeed, MaxFlightSpeed);

            Invoke("SetRandomMode", delay);
        }

        /// <summary>
        /// Cancels any other pending call so one queued choice does not follow another. Each test
        /// draws a new random value. Example with SoarFrequency 0.1, DiveFrequency 0.5 and no
        /// recent dive: soar 10%, dive 0.9 × 0.5 = 45%, flap the remaining 45%. Right after a dive
        /// it always flaps.
        /// </summary>
        public void SetRandomMode()
        {
            CancelInvoke("SetRandomMode");

            if (mHasRecentlyDived == false && UnityEngine.Random.value < SoarFrequency)
            {
                Soar();
            }
            else if (mHasRecentlyDived == false && UnityEngine.Random.value < DiveFrequency)
            {
                Dive();
            }
            else
            {
                Flap();
            }
        }

        /// <summary>
        /// Only acts in Flying. CalculateNewAnimationSpeed runs before the dive flag is cleared, so
        /// a flap right after a dive or TakeOff gets MaxAnimSpeed.
        /// </summary>
        public void Flap()
        {
            if (IsInAir)
            {
                mIsSoaring = false;

                CalculateNewAnimationSpeed();
                WayPoint = GetRandomWaypoint();
                mHasRecentlyDived = false;
            }
        }

        /// <summary>
        /// Returns a world-space point: a uniform offset in the wander box, added to the roam
        /// centre, or to the bird's own position with a log line when no tracker is set. With
        /// below-avoidance on, a collider found within the avoidance distance under the point lifts
        /// it to one unit above the hit.
        /// </summary>
        public Vector3 GetRandomWaypoint()
        {
            Vector3 random = new Vector3(
                UnityEngine.Random.Range(-WanderMaxWidth, WanderMaxWidth),
                UnityEngine.Random.Range(-WanderMaxHeight, WanderMaxHeight),
                UnityEngine.Random.Range(-WanderMaxLength, WanderMaxLength)
                ); // relative to us, will add pos afterwards

            RaycastHit hit;

            if (mFlockTracker != null)
            {
                random += mFlockTracker.RoamCenter;
            }
            else
            {
                random += this.transform.position;
                Debug.Log("bird doesn't have flock tracker. trying to fly to " + random);
            }

            // Check to make sure we won't fly into hill/terrain/etc.
            if (ShouldAvoidCollidersBelow && Physics.Raycast(random, Vector3.down, out hit, mAvoidDistance, AvoidanceMask))
            {
                random.y = hit.point.y + 1;
            }

            return random; // In world space
        }

        /// <summary>
        /// Only in Flying: picks a new waypoint and marks soaring, which starts SoarTimeLimit
        /// counting.
        /// </summary>
        public void Soar()
        {
            if (IsInAir)
            {
                // new random spot
                WayPoint = GetRandomWaypoint();

                mIsSoaring = true;
            }
        }

        // Doesn't really dive, it just flies down then
        public void Dive()
        {
            // Lowers a random waypoint. With below-avoidance on and ground within DiveDepth + 1
            // under it, the waypoint goes to ground height; otherwise it goes down by DiveDepth.
            // Example with DiveDepth 4 at y 10: ground at 7 gives y 7, and no ground within 5
            // gives y 6. Unlike Soar and Flap, it does not check IsInAir.
            Vector3 newDest = GetRandomWaypoint();

            RaycastHit hit;

            if (ShouldAvoidCollidersBelow && Physics.Raycast(newDest, Vector3.down, out hit, DiveDepth + 1, AvoidanceMask))
            {
                newDest.y = hit.point.y;
            }
            else
            {
                newDest.y -= DiveDepth;
            }

            WayPoint = newDest;
            mHasRecentlyDived = true;
        }

        /// <summary>
        /// A random speed for a normal flap in flight; the maximum after a dive or while landing or
        /// landed.
        /// </summary>
        public void CalculateNewAnimationSpeed()
        {
            if (!mHasRecentlyDived && !IsLandingOrLanded)
            {
                mAnimationSpeed = UnityEngine.Random.Range(MinAnimSpeed, MaxAnimSpeed);
            }
            else
            {
                mAnimationSpeed = MaxAnimSpeed;
            }

        }

        #endregion

        #region landing

        /// <summary>
        /// Reserves the nearest free slot for this bird. On success it stores the reference,
        /// tuning, slot and offset world position, and enters Landing. On failure nothing changes
        /// and it returns false.
        /// </summary>
        public bool TryLandNearby()
        {
            var landingObject = LandingSlotComponent.GetNearestUnoccupiedSlot(transform.position);
            SlotComponent.SlotName reservedSlot;

            if (landingObject != null && landingObject.TryReserveUnoccupiedSlot(gameObject, out reservedSlot))
            {
                mLandingObject = new Service.Persistence.GameObjectRef(landingObject.gameObject);
                mLandingTuning = landingObject.Tuning;
                mLandingSlot = reservedSlot;
                mLandingWorldLocation = landingObject.GetComponent<SlotComponent>().GetSlotWorldPosition(mLandingSlot) + LandingPosOffset;
                CurrentState = FlightState.Landing;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lands at a given point with the given tuning without reserving a slot, so
        /// ReleaseLandingSpot gets nothing new to release.
        /// </summary>
        public void LandAtExactPosition(Vector3 position, LandingSlotComponent.LandingTuning tuning)
        {
            mLandingTuning = tuning;

            mLandingWorldLocation = position + LandingPosOffset;
            CurrentState = FlightState.Landing;
        }

        public void PlayLandingAnimation()
        {
        }

        /// <summary>
        /// Runs each Landing frame. Between 0.5 and 5 units it slows to MinFlightSpeed times
        /// LandingSpeedModifier, takes the turn rate from the tuning and turns off avoidance.
        /// Within 0.5 it lands once inside SnapLandDistance, and otherwise also nudges straight at
        /// the target. The turn rate then rises by 0.01, so outside the 0.5–5 band it keeps
        /// tightening; inside that band it is reset each frame first.
        /// </summary>
        public void AdjustForLanding()
        {
            WayPoint = mLandingWorldLocation;

            float distance = Vector3.Distance(transform.position, mLandingWorldLocation);
            if (distance < 5.0f && distance > 0.5f)
            {
                if (mLandingTuning.PlaySoarAnimationOnApproach)
                {
                    PlayLandingAnimation();
                }

                mTargetSpeed = MinFlightSpeed * mLandingTuning.LandingSpeedModifier;
                mDamping = mLandingTuning.LandingTurnSpeedModifier;
                mCanCheckAvoidance = false;
            }

            if (distance <= 0.5f)
            {
                if (distance <= mLandingTuning.SnapLandDistance)
                {
                    Land();
                }
                else
                {
                    // Slowly approach
                    mTargetSpeed = MinFlightSpeed * mLandingTuning.LandingSpeedModifier;
                    var forward = mLandingWorldLocation - transform.position;
                    // An extra step straight at the target on top of the forward motion, so the
                    // bird closes in even when its heading is off.
                    transform.position += forward.normalized*Time.deltaTime*mCurrentSpeed* mLandingTuning.LandingSpeedModifier;
                }
            }

            mDamping += 0.01f;
        }

        /// <summary>
        /// Keeps only the body's yaw and resets the model's local rotation, leaving the bird
        /// upright.
        /// </summary>
        public void StraightenModelRotation(bool straightenX=false)
        {
            Vector3 eulers = transform.eulerAngles;
            eulers.x = 0;
            eulers.z = 0;

            transform.eulerAngles = eulers;
            m_Model.transform.localRotation = Quaternion.identity;
        }

        public void Land()
        {
            CurrentState = FlightState.Landed;

            StraightenModelRotation();
        }

        /// <summary>
        /// Releases the slot only if the landing object still exists, but clears the stored landing
        /// data either way.
        /// </summary>
        private void ReleaseLandingSpot()
        {
            if (mLandingObject != null)
            {
                var obj = mLandingObject.Get();
                if (obj != null)
                {
                    obj.GetComponent<LandingSlotComponent>().ReleaseSlot(mLandingSlot);
                }
                mLandingObject = null;
                mLandingSlot = SlotComponent.SlotName.UNKNOWN;
                mLandingWorldLocation = Vector3.zero;
            }
        }

        /// <summary>
        /// Resets current speed to zero with full target speed and turn rate. State must be Flying
        /// before Flap, which does nothing otherwise; Flap's waypoint is then moved to 10 units
        /// above the bird's current height. Avoidance returns after 2 seconds only if the bird is
        /// still flying, and the slot is released last.
        /// </summary>
        public void TakeOff()
        {
            mDamping = MaxDamping;
            mTargetSpeed = MaxFlightSpeed;
            mHasRecentlyDived = true;
            mCurrentSpeed = 0;

            Invoke("TurnOnAvoidanceIfInFlight", 2.0f);

            CurrentState = FlightState.Flying;
            Flap();

            WayPoint = new Vector3(WayPoint.x, transform.position.y + 10, WayPoint.z);

            ReleaseLandingSpot();
        }

        private void TurnOnAvoidanceIfInFlight()
        {
            if(CurrentState == FlightState.Flying)
            {
                mCanCheckAvoidance = true;
            }
        }

        #endregion

        /// <summary>
        /// Marks the current waypoint in the editor while the bird is selected.
        /// </summary>
        void OnDrawGizmosSelected()
        {
            // Draw a magenta sphere at the waypoint
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(WayPoint, 1);
        }
    }
}
