/*
 * Reaction side of a combat exchange, built on SocialB's reaction behaviour. It copies the
 * definition's post-interaction autonomy speed. When the attacker reports success, a NONE speed
 * schedules an autonomy ping. As an IRunAutonomyPing, it asks for a ping only after master success
 * with an IMMEDIATE speed.
 */
using Assets.Scripts.Components.Autonomy;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class CombatInteractionB : SocialB
    {
        protected override Interaction CreateInteractionInstance()
        {
            return new CombatInteractionBInteraction();
        }

        // Just the base CombatInteractionB class to keep the same interaction name for the repurposing.
        public class CombatInteractionBInteraction : SocialB.SocialBInteraction, IRunAutonomyPing
        {
            /// <summary>
            /// NONE until Setup copies the definition's AutonomySpeedAfterInteractionDone, and that
            /// copy is what AutonomySpeedAfterDone returns.
            /// </summary>
            public AutonomySpeedType AutonomySpeedOverride = AutonomySpeedType.NONE;

            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                AutonomySpeedOverride = definition.AutonomySpeedAfterInteractionDone;
            }

            public override AutonomySpeedType AutonomySpeedAfterDone
            {
                get { return AutonomySpeedOverride; }
            }

            public override void OnMasterSuccess()
            {
                // The base success handling runs first, then this adds the scheduled ping for the
                // NONE speed.
                base.OnMasterSuccess();

                if (AutonomySpeedAfterDone == AutonomySpeedType.NONE)
                {
                    mActorAutonomyComponent.ScheduleAutonomyPing();
                }
            }

            public bool ShouldRunAutonomyPing()
            {
                // Both conditions must hold, so a failed or unfinished exchange never requests the
                // immediate ping.
                return mMasterInteractionSuccess &&
                       AutonomySpeedAfterDone == AutonomySpeedType.IMMEDIATE;
            }
        }
    }
}
