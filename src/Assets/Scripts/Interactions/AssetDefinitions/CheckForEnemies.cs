/*
 * Runs a short "look around" reaction, then looks for a fight. The actor turns to face its target,
 * plays a configurable one-shot animation and, if it is not already in combat, asks its autonomy
 * component for an interaction that serves the FIGHT motive. A found interaction is chained after
 * this one. Test accepts every actor and target. After each yield, Run checks for an exit reason
 * so that an interrupted interaction stops before its next step.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Autonomy;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class CheckForEnemies : InteractionAssetDefinition
    {
        /// <summary>
        /// One-shot animation that Run plays after turning. It is set on the asset and defaults to
        /// Fiddle.
        /// </summary>
        public OneShotAnimState ReactionAnimState = OneShotAnimState.Fiddle;

        protected override Interaction CreateInteractionInstance()
        {
            return new CheckForEnemiesInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class CheckForEnemiesInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                // A self-targeted interaction skips the turn, because facing itself gives no
                // direction.
                if (Actor != Target)
                {
                    yield return mActorRoutingComponent.TurnToFaceYielding(Target);
                }

                if (HasAnyExitReason)
                {
                    yield break;
                }

                CheckForEnemies def = Definition as CheckForEnemies;

                yield return PlayAnimation(def.ReactionAnimState);

                if (HasAnyExitReason)
                {
                    yield break;
                }

                Services.Combat.GetCombatSituation(Actor);
                // An actor that is already fighting has nothing to look for, so the interaction
                // ends without chaining anything.
                if (Services.Combat.IsInCombat(Actor))
                {
                    yield break;
                }

                // The search covers the actor's own motives within its autonomy ping radius. It
                // must include FIGHT and ignores the last clicked point, so only nearby fight
                // options count.
                AutonomyRequestParameters settings = new AutonomyRequestParameters(mActorMotiveComponent.GetMotiveTypes(),
                                                                                   mActorAutonomyComponent.AutonomyPingRadius);
                settings.ShouldLog = false;
                settings.AddRequiredMotive(Motive.FIGHT);
                settings.AlsoCheckLastUserClickedPoint = false;
                Interaction autonomousInteraction = mActorAutonomyComponent.RunAutonomyForDesires(settings, InteractionPriority.COMBAT_NONCRITICAL);
                // A null result means nothing qualified at COMBAT_NONCRITICAL priority, and the
                // interaction simply ends.
                if (autonomousInteraction != null)
                {
                    TryPushAsContinuation(autonomousInteraction);
                }
            }
        }
    }
}
