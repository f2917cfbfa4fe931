/*
 * Defines a social that is offered only when the target is another, friendly character whose
 * posture allows socials and who carries a configured buff. On success the target gains a second
 * buff and loses the first. Test gates availability and CreateInteractionInstance builds the
 * nested interaction. That interaction reads the same two buff fields from its Definition, both to
 * recheck the target and to apply the outcome.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_AddRemoveBuff : SocialA
	{
		public BuffAssetDefinition BuffToBeRemoved;

		public BuffAssetDefinition BuffAddedIfSuccess;

		protected override Interaction CreateInteractionInstance()
		{
			return new AddRemoveBuffSocialInteraction();
		}

		/// <summary>
		/// Returns false at the first failed gate; base.Test is never called, so every availability
		/// rule for this social is the list here.
		/// </summary>
		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			if (target == actor)
			{
				return false;
			}
			if (Services.Factions.GetFactionReaction(actor, target) != Service.FactionManager.FactionReaction.FRIENDLY)
			{
				return false;
			}
			Components.Postures.Posture currentPosture = PostureComponent.GetCurrentPosture(target);
			if (currentPosture == null || !currentPosture.AllowSocials)
			{
				return false;
			}
			BuffComponent component = target.GetComponent<BuffComponent>();
			if (component == null || !component.HasBuff(BuffToBeRemoved))
			{
				return false;
			}
			return true;
		}

		private class AddRemoveBuffSocialInteraction : SocialA.SocialAInteraction
		{
			protected override void OnSocialSuccessful()
			{
				Social_AddRemoveBuff obj = Definition as Social_AddRemoveBuff;
				BuffComponent component = Target.GetComponent<BuffComponent>();
				component.AddBuff(obj.BuffAddedIfSuccess);
				component.RemoveBuff(obj.BuffToBeRemoved);
				base.OnSocialSuccessful();
			}

			/// <summary>
			/// Only the required buff is rechecked while the social runs; friendliness and posture
			/// are not.
			/// </summary>
			public override bool IsTargetStillValid(GameObject actor, GameObject target)
			{
				Social_AddRemoveBuff obj = Definition as Social_AddRemoveBuff;
				BuffComponent component = target.GetComponent<BuffComponent>();
				if (component == null || !component.HasBuff(obj.BuffToBeRemoved))
				{
					return false;
				}
				return true;
			}
		}
	}
}
