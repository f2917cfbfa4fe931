/*
 * Turns an NPC into a player-controlled character during a spin animation. Run registers OnMidSpin
 * for the mid-spin animation event and then plays the spin. When the event fires, the actor is
 * asked to take DesiredProfession, joins the player faction and tries to register as player
 * controllable.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class NPCBecomePlayable: InteractionAssetDefinition
	{
		#region public variables
		public ProfessionAssetDefinition DesiredProfession;
		public LocalizedString JoinedTownMessage;
		#endregion

		#region InteractionAssetDefinition implementation
		protected override Interaction CreateInteractionInstance()
		{
			return new NPCBecomePlayableInteraction();
		}
		public override bool Test(UnityEngine.GameObject actor, UnityEngine.GameObject target, bool isAutonomous)
		{
			return true;
		}
		#endregion

		#region internal classes
		public class NPCBecomePlayableInteraction : Interaction
		{
			#region Interaction implementation
			public override IEnumerator Run()
			{
                // The callback is added before the animation starts so the mid-spin event is
                // caught.
                AddAnimationCallback(AnimationEventId.MID_SPIN, OnMidSpin);
                yield return PlayAnimation(OneShotAnimState.Spin);
			}

			private void OnMidSpin(AnimationEventId eventId)
			{
				ProfessionAssetDefinition desiredProfession = (Definition as NPCBecomePlayable).DesiredProfession;
                mActorProfessionComponent.RequestChangeToProfession(desiredProfession);

				mActorCharacterInstance.Description.ChangeFaction(Services.Factions.PlayerFactionType);
				mActorCharacterInstance.TryRegisterPlayerControllable();
            }
            #endregion
        }
		#endregion
	}
}
