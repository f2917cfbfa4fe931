/*
 * Has an actor route to a target, eat there for EatTimeMins, and then either damage a farm dirt
 * plot or use up one stack of a gatherable. When only one stack is left, or the target has no
 * stack component, the target is destroyed instead. Test and the route callback both reject a plot
 * that can't be damaged, and optionally reject when a scary object is near the target. While
 * eating, the peck callback extends the plot owner's alarm in step with elapsed time. Run caches
 * the plot and the crow-check flag before routing, because ShouldContinueToDestination reads them
 * during the route.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Farm;
using Assets.Scripts.Components.Routing;
using Assets.Scripts.HelperClasses;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class EatFromDirtPlots : InteractionAssetDefinition
    {
        [Header("Positive Values Only")]
        public float FarmHealthDamagePerMin = 1f;
        public int EatTimeMins = 30;
        public bool CrowCheckForScaryObject = false;

        protected override Interaction CreateInteractionInstance()
        {
            return new EatFromDirtPlotsInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            // The scary-object check applies only to autonomous tests with CrowCheckForScaryObject
            // on, so a directed request skips it here.
            if (isAutonomous && CrowCheckForScaryObject && CrowBuffInstance.GetScaryGameObjectNearby(actor, target) != null)
            {
                return false;
            }

            var dirtPlotComp = target.GetComponent<FarmDirtPlotComponent>();
            // Targets without a dirt plot component pass; Run treats them as stacked gatherables.
            if (dirtPlotComp != null && !dirtPlotComp.CanBeDamaged())
            {
                return false;
            }

            return true;
        }
        
        private class EatFromDirtPlotsInteraction : Interaction
        {
            /// <summary>
            /// Both fields are filled at the start of Run and then read by the route callback and
            /// the loop callback.
            /// </summary>
            FarmDirtPlotComponent mDirtPlot = null;
            bool mCrowCheck = false;

            public override IEnumerator Run()
            {
                mDirtPlot = Target.GetComponent<FarmDirtPlotComponent>();

                var def = Definition as EatFromDirtPlots;
                mCrowCheck = def.CrowCheckForScaryObject;

                var routeStage = new RouteToSingleDestinationWithCallback();
                // ShouldContinueToDestination is given to the route so the walk stops if the
                // target disappears, a scary object shows up or the plot becomes undamageable.
                routeStage.SetDestination(Target.transform.position, ShouldContinueToDestination, Target, 0f);
                yield return routeStage.ExecuteRoute(this, mActorRoutingComponent, Definition.RoutingReserve);
                if (HasAnyExitReason)
                {
                    yield break;
                }

                // Test runs again on arrival with isAutonomous true, so the crow check applies
                // here even to a directed request when the flag is on.
                if (!def.Test(Actor, Target, true))
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                yield return DoLoop(def.EatTimeMins, ExitReason.DEFAULT, PeckCallback, LoopingAnimState.Eat);
                // A SUCCESS exit counts as finishing the meal. Any other exit reason skips the
                // damage step.
                if (HasAnyExitReason && !HasOneOfExitReason(ExitReason.SUCCESS))
                {
                    yield break;
                }

                if (mDirtPlot != null)
                {
                    mDirtPlot.SetDamaged(true);
                }
                else
                {
                    var go = Target;
                    var gatherComp = go.GetComponent<StackedGatherableComponent>();

                    // With more than one stack, one is removed and the target stays, e.g. 3 stacks
                    // become 2. At one stack, or with no stack component, the target is removed.
                    if (gatherComp != null && gatherComp.CurrentStacks > 1)
                    {
                        gatherComp.ChangeStacks(-1);
                    }
                    else
                    {
                        // The target is unlinked and the actor's posture popped before the object
                        // is destroyed.
                        UnlinkTarget();
                        Actor.GetComponent<PostureComponent>().PopPosture();
                        Utils.DestroyObjectSafe(go);
                    }
                }
            }

            /// <summary>
            /// The route keeps going only while this returns true.
            /// </summary>
            private bool ShouldContinueToDestination(GameObject router, Vector3 dest)
            {
                if (Target == null)
                {
                    return false;
                }

                if (mCrowCheck && CrowBuffInstance.GetScaryGameObjectNearby(router, Target) != null)
                {
                    return false;
                }

                if (mDirtPlot != null && !mDirtPlot.CanBeDamaged())
                {
                    return false;
                }

                return true;
            }

            private void PeckCallback(float elapsedTime)
            {
                if (mDirtPlot != null)
                {
                    // For example, 15 elapsed minutes extend the owner's alarm by 0.5, and 30
                    // minutes by 1.
                    float alarmAmount = elapsedTime / 30f; //This mainline timing is based on how quickly the plot gets knocked over, which is also the duration for the whole interaction
                    mDirtPlot.Owner.ExtendAlarm(alarmAmount);
                }
            }
        }
    }
}
