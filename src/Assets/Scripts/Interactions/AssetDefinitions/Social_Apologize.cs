/*
 * Defines an apology social that an actor can offer only to a target holding the recently-fought
 * buff with that actor recorded as its instigator; success removes that buff from both actor and
 * target.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_Apologize : SocialA
	{
		public BuffAssetDefinition RecentlyFoughtBuff;

		protected override Interaction CreateInteractionInstance()
		{
			return new Social_ApologizeInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			// The is-pattern both checks the buff instance's type and binds it, so a missing
			// component, a missing instance or an instance of another type all fail the test.
			if (!target.GetComponent<BuffComponent>() ||
			    !(target.GetComponent<BuffComponent>().GetBuffInstance(RecentlyFoughtBuff.AssetPath) is
				    RecentlyFoughtBuffInstance recentlyFoughtBuffInstance))
			{
				return false;
			}

			long objectId = Utils.GetObjectId(actor);
			if (recentlyFoughtBuffInstance.InstigatorId != objectId)
			{
				return false;
			}

			return base.Test(actor, target, isAutonomous);
		}

		private class Social_ApologizeInteraction : SocialA.SocialAInteraction
		{
			protected override void OnSocialSuccessful()
			{
				Social_Apologize socialApologize = Definition as Social_Apologize;
				Actor.GetComponent<BuffComponent>().RemoveBuff(socialApologize.RecentlyFoughtBuff);
				Target.GetComponent<BuffComponent>().RemoveBuff(socialApologize.RecentlyFoughtBuff);
				base.OnSocialSuccessful();
			}

			/// <summary>
			/// The target stays valid only while its running interaction priority is no higher than
			/// this interaction's own priority.
			/// </summary>
			public override bool IsTargetStillValid(GameObject actor, GameObject target)
			{
				return Utils.GetRunningInteractionPriority(target) <= Priority;
			}
		}
	}
}
