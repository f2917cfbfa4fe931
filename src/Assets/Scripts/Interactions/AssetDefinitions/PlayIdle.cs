/*
 * Defines an idle interaction whose content comes from public fields set on the instance: an
 * optional thought balloon, an optional one-shot animation and a display name. Run shows the
 * balloon when one is set and the actor has a headline balloon, then plays the animation unless it
 * is None.
 */
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Headlines;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class PlayIdle : InteractionAssetDefinition
    {
        protected override Interaction CreateInteractionInstance()
        {
            return new PlayIdleInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public class PlayIdleInteraction : Interaction, IdleInteraction
        {
            public OneShotAnimState IdleAnim;
            public ThoughtBalloonComponent.ThoughtBalloonDefinition ThoughtBalloon;
            public string IdleName;

            /// <summary>
            /// Fixed at false for every instance, unlike PlayReaction, which reads this value from
            /// its definition.
            /// </summary>
            public bool PersistAsLastInteraction
            {
                get
                {
                    return false;
                }
            }

            public override string GetLocalizedName()
            {
                // The name is returned as stored, with no localization here.
                return IdleName;
            }

            public override IEnumerator Run()
            {
                if (ThoughtBalloon != null)
                {
                    HeadlineManagerComponent headlineComponent = Actor.GetComponent<HeadlineManagerComponent>();
                    // The balloon is tested as a Unity object, so a missing or destroyed balloon
                    // skips the display.
                    if ((headlineComponent != null) && (headlineComponent.ThoughtBalloon))
                    {
                        headlineComponent.ThoughtBalloon.ShowBalloon(ThoughtBalloon);
                    }
                }

                if (IdleAnim != OneShotAnimState.None)
                {
                    yield return PlayAnimation(IdleAnim);
                }
            }
        }
    }
}
