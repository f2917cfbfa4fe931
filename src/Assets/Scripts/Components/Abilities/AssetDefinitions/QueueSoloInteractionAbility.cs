/*
 * Queues an interaction on the target returned by GetTarget, which is the user itself unless a
 * subclass overrides it. Use is allowed when a target exists, the interaction's test passes, and
 * no cooldown remains for this ability's asset path. Finalizing starts the cooldown and builds an
 * entry for the user. With GroupQueue set, it also adds entries for other selected characters that
 * qualify, then hands the list to QueueSoloInteraction. The tooltip and
 * GetPercentCooldownRemaining read the same per-path cooldown.
 */
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.DateTime;
using ModelShark;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
	[CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/Queue Solo Interaciton", order = 1)]
	public class QueueSoloInteractionAbility : AbilityAssetDefinition, IHasCooldown
	{
		public InteractionAssetDefinition InteractionToQueue;
		public Assets.Scripts.Interactions.Interaction.InteractionPriority QueuePriorty = Assets.Scripts.Interactions.Interaction.InteractionPriority.USER_DIRECTED;
		public float CooldownInHours;
		public bool GroupQueue;

		public override bool CanBeUsed(GameObject user)
		{
			GameObject target = GetTarget(user);
			if (target == null)
			{
				return false;
			}
			if (!InteractionToQueue.Test(user, target, false))
			{
				return false;
			}
			// Cooldowns are tracked by this asset's path, not by the ability instance.
			return CooldownTrackerComponent.GetCooldownRemainingTicks(user, base.AssetPath) <= 0;
		}

		private bool ShouldAlsoQueueOnSelected(GameObject selected)
		{
			AbilitiesComponent abilities = selected.GetComponent<CharacterInstanceComponent>().Abilities;
			if (abilities == null)
			{
				return false;
			}
			if (!abilities.HasAbility(base.AssetPath))
			{
				return false;
			}
			return CanBeUsed(selected);
		}

		public override bool FinalizeUse(GameObject user)
		{
			// A running cooldown refuses the use before any new cooldown is added.
			if (CooldownTrackerComponent.GetCooldownRemainingTicks(user, base.AssetPath) > 0)
			{
				return false;
			}
			// A CooldownInHours of zero or less adds no cooldown, so the ability can be used again
			// immediately.
			if (CooldownInHours > 0f)
			{
				user.GetComponent<CooldownTrackerComponent>().AddCooldown(base.AssetPath, CooldownInHours);
			}
			GameObject target = GetTarget(user);
			if (target == null)
			{
				return false;
			}
			List<InteractionData> list = new List<InteractionData>();
			list.Add(new InteractionData(user, target, QueuePriorty));
			if (GroupQueue)
			{
				foreach (GameObject interactionQueueCharacter in Services.CharacterManager.GetInteractionQueueCharacters())
				{
					if (!(interactionQueueCharacter == user) && ShouldAlsoQueueOnSelected(interactionQueueCharacter))
					{
						list.Add(new InteractionData(interactionQueueCharacter, target, QueuePriorty));
					}
				}
			}
			QueueSoloInteraction(list);
			return true;
		}

		protected virtual GameObject GetTarget(GameObject user)
		{
			return user;
		}

		protected virtual void QueueSoloInteraction(List<InteractionData> list)
		{
			InteractionToQueue.Queue(list, true);
		}

		public override void FormatTooltip(GameObject user, TooltipTrigger tooltip)
		{
			base.FormatTooltip(user, tooltip);
			long cooldownRemainingTicks = CooldownTrackerComponent.GetCooldownRemainingTicks(user, base.AssetPath);
		    if (cooldownRemainingTicks > 0)
		    {
		        // Rebuilds the body text from the description plus the remaining cooldown time,
		        // replacing the body text the base tooltip set.
		        StringBuilder obj = new StringBuilder(Localization.LocalizeString(Description, user));
		        string timeStringNoAlloc = FormattedDate.GetTimeStringNoAlloc(cooldownRemainingTicks);
		        string text = Localization.LocalizeError(GlobalGameData.Tuning.CooldownRemaining, timeStringNoAlloc);
		        obj.AppendLine(text);
		        tooltip.SetText("BodyText", obj.ToString());
		    }
        }

		public float GetPercentCooldownRemaining(GameObject user)
		{
			if (CooldownInHours > 0f)
			{
				long cooldownRemainingTicks = CooldownTrackerComponent.GetCooldownRemainingTicks(user, base.AssetPath);
				if (cooldownRemainingTicks > 0)
				{
					// Treats one hour as 3,600,000 ticks. For example, with CooldownInHours 2 and
					// 3,600,000 ticks left, the result is 0.5.
					return (float)cooldownRemainingTicks / (CooldownInHours * 3600000f);
				}
			}
			return 0f;
		}
	}
}
