/*
 * Implements a buff that pauses work while it is active: it freezes the intensity of the actor's
 * work motive, and on add it also cancels the current visible interaction if that interaction
 * advertises work. Restore only applies the freeze again, without the cancel, and removal releases
 * the freeze.
 */
namespace Assets.Scripts.Components.Buff
{
	using Assets.Scripts.Components.Catalog;
	using Assets.Scripts.Components.Motives;
	using Assets.Scripts.Components.Professions;
	using Assets.Scripts.Components.Relationships;
	using Assets.Scripts.Components.Trait;
	using Assets.Scripts.Interactions;
	using Assets.Scripts.Service;
	using Assets.Scripts.Service.Persistence;

    using Assets.Scripts.Components.Character;
    using UnityEngine;

	[PersistedClass]
	public class TakingABreakBuffInstance : BuffInstance
	{
		private void FreezeWorkMotive()
		{
			MotiveComponent mot = Actor.GetComponent<MotiveComponent>();
			if(mot != null)
			{
				// Does nothing when the actor has no motive component or no work motive data.
				MotiveIntensityPair workMot = mot.GetMotiveData(Motive.DO_WORK);
				if(workMot != null)
				{
					workMot.FreezeIntensity(false);
				}
			}
		}

		public override void OnAdd()
		{
			base.OnAdd();
			FreezeWorkMotive();

			InteractionQueueComponent qInst = Actor.GetComponent<InteractionQueueComponent>();
			if(qInst != null)
			{
				Interaction interaction = qInst.CurrentVisibleInteraction;
				if(interaction != null && interaction.AdvertisesMotive(Motive.DO_WORK))
				{
					// Cancels through the user-cancel path, using the interaction's id.
					qInst.TryUserCancelInteraction(interaction.Id);
				}
			}
		}

		public override void OnRestore()
		{
			FreezeWorkMotive();
			base.OnRestore();
		}

		public override void OnRemove()
		{
			MotiveComponent mot = Actor.GetComponent<MotiveComponent>();
			if(mot != null)
			{
				MotiveIntensityPair workMot = mot.GetMotiveData(Motive.DO_WORK);
				if(workMot != null)
				{
					workMot.UnfreezeIntensity();
				}
			}
			base.OnRemove();
		}
	}
}
