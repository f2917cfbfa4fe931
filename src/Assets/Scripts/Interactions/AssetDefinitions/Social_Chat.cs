/*
 * Defines the chat social and its buff side effects. Test adds autonomous-only limits unless the
 * actor is a Socialite, then requires that the pair have met. The nested interaction runs the base
 * outcome first and then hands nice-chat or insulting-chat buffs to both sides. Its validity check
 * decides how long the target may be kept in the chat.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_Chat : SocialA
	{
		public BuffIntPair NiceChatBuffAndChance;

		public BuffIntPair InsultingChatBuffAndChance;

		protected override Interaction CreateInteractionInstance()
		{
			return new ChatInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			// User-directed chats, and autonomous ones by a Socialite, skip the interruptibility,
			// priority and existing-buff checks and only need the pair to have met.
			if (isAutonomous)
			{
				if (!TraitComponent.HasTrait(actor, TraitType.Socialite))
				{
					if (!Utils.CanBeInterruptedForSocials(target))
					{
						return false;
					}
					if (Utils.GetRunningInteractionPriority(target) > Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION)
					{
						return false;
					}
					// An actor already carrying the nice-chat buff will not autonomously start
					// another chat; a null pair skips this check.
					if (NiceChatBuffAndChance != null && BuffComponent.HasBuff(actor, NiceChatBuffAndChance.Buff))
					{
						return false;
					}
				}
			}
			if (!RelationshipComponent.HasMet(actor, target, out RelationshipTuning.RelationshipType _))
			{
				return false;
			}
			return true;
		}

		private class ChatInteraction : SocialA.SocialAInteraction
		{
			protected override void ExecuteSocialOutcome(bool socialSuccess, RelationshipTuning.RelChangeType relChange)
			{
				base.ExecuteSocialOutcome(socialSuccess, relChange);
				Social_Chat obj = Definition as Social_Chat;
				BuffComponent component = Target.GetComponent<BuffComponent>();
				if (socialSuccess)
				{
					// A PositiveLarge change on success grants the nice-chat buff to both
					// outright; smaller successes call AddBuffWithChance once for each side.
					if (relChange == RelationshipTuning.RelChangeType.PositiveLarge)
					{
						mActorBuffComponent.AddBuff(obj.NiceChatBuffAndChance.Buff);
						component.AddBuff(obj.NiceChatBuffAndChance.Buff);
					}
					else
					{
						mActorBuffComponent.AddBuffWithChance(obj.NiceChatBuffAndChance);
						component.AddBuffWithChance(obj.NiceChatBuffAndChance);
					}
				}
				else
				{
					mActorBuffComponent.AddBuffWithChance(obj.InsultingChatBuffAndChance);
					component.AddBuffWithChance(obj.InsultingChatBuffAndChance);
				}
			}

			public override bool IsTargetStillValid(GameObject actor, GameObject target)
			{
				var component = target.GetComponent<InteractionQueueComponent>();
				Interaction currentVisibleInteraction = component.CurrentVisibleInteraction;
				var result = Interaction.InteractionPriority.NONE;
				if (currentVisibleInteraction != null)
				{
					result = currentVisibleInteraction.Priority;
					// If the target is already running the interaction held in
					// mPushedInteractionB, it stays valid whatever its priority.
					if (currentVisibleInteraction == mPushedInteractionB)
					{
						return true;
					}
				}
				// User-directed chats only require that the target's visible interaction priority,
				// NONE when there is none, is not above this chat's priority.
				if (IsUserDirected)
				{
					return result <= Priority;
				}

				Components.Postures.Posture currentPosture = PostureComponent.GetCurrentPosture(target);
				if (currentPosture == null || !currentPosture.AllowSocials)
				{
					return false;
				}
				if (mActorTraitComponent.HasTrait(TraitType.Socialite))
				{
					return true;
				}
				return Utils.CanBeInterruptedForSocials(target) && result <= Interaction.InteractionPriority.AUTONOMOUS_CONTINUATION;
			}
		}
	}
}
