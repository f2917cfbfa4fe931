/*
 * Defines a social that asks a friendly, player-controllable character who is neither SPECIAL nor
 * MAIN_CHARACTER to leave. Test also rejects targets whose posture disallows socials or who
 * already carry the packing-bags buff. On success the asked-to-stay buff is removed and the
 * packing-bags buff is added. That buff in turn makes both Test and IsTargetStillValid reject the
 * same target afterwards.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_AskToLeave : SocialA
	{
		public BuffAssetDefinition PackingBagsBuff;

		public BuffAssetDefinition AskedToStayBuff;

		protected override Interaction CreateInteractionInstance()
		{
			return new AskToLeaveInteraction();
		}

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
			// The character manager is asked by the target's object id, not by its GameObject.
			if (!Services.CharacterManager.IsPlayerControllableCharacter(Utils.GetObjectId(target)))
			{
				return false;
			}
			CharacterInstanceComponent characterInstanceComponent = target.GetComponent<CharacterInstanceComponent>();
			// A target without a CharacterInstanceComponent skips this flag check rather than
			// failing it; carrying either flag alone is enough to refuse.
			if (characterInstanceComponent != null && characterInstanceComponent.HasAnyFlag(Components.CharacterDescription.SimpleCharacterDescription.CharacterFlags.SPECIAL | Components.CharacterDescription.SimpleCharacterDescription.CharacterFlags.MAIN_CHARACTER))
			{
				return false;
			}
			Components.Postures.Posture currentPosture = PostureComponent.GetCurrentPosture(target);
			if (currentPosture == null || !currentPosture.AllowSocials)
			{
				return false;
			}
			BuffComponent component = target.GetComponent<BuffComponent>();
			// A missing BuffComponent also fails, since success has to add a buff to it.
			if (component == null || component.HasBuff(PackingBagsBuff))
			{
				return false;
			}
			return true;
		}

		private class AskToLeaveInteraction : SocialAInteraction
		{
			protected override void OnSocialSuccessful()
			{
				Social_AskToLeave obj = Definition as Social_AskToLeave;
				BuffComponent component = Target.GetComponent<BuffComponent>();
				component.RemoveBuff(obj.AskedToStayBuff);
				component.AddBuff(obj.PackingBagsBuff);
			}

			public override bool IsTargetStillValid(GameObject actor, GameObject target)
			{
				Social_AskToLeave obj = Definition as Social_AskToLeave;
				BuffComponent component = target.GetComponent<BuffComponent>();
				if (component == null || component.HasBuff(obj.PackingBagsBuff))
				{
					return false;
				}
				return true;
			}
		}
	}
}
