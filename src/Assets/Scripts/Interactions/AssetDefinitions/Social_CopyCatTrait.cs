/*
 * Defines a best-friend social that lets the actor copy one of the target's traits, picked by its
 * position TraitIndex, subject to a per-actor cooldown. Test and OnSocialSuccessful both check
 * that the trait exists and that CanAddTrait accepts it alongside the actor's traits. Success
 * changes no traits directly; it opens a dialog listing the actor's own traits. When the player
 * accepts with one picked, a USER_DIRECTED ChangeTraits interaction swapping it for the copied
 * trait is queued next on the actor. The cooldown starts only if that queueing succeeds.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class Social_CopyCatTrait : SocialA
	{
		/// <summary>
		/// Hours passed to AddCooldown once a swap is queued; zero or less records no cooldown.
		/// </summary>
		public float CooldownInHours = 24f;

		public string CooldownKey = "Social:CopyCat";

		[Header("Copy Cat Specific Tuning")]
		public int TraitIndex;

		public override string GetLocalizedName(InteractionData data)
		{
			GameObject target = data.Target;
			// Expects the target's trait list to hold an entry at TraitIndex, as Test requires,
			// and puts that trait's name into the localized string.
			var traitDefinition = Assets.Scripts.Components.Trait.TraitDefinition.GetTraitDefinition(target.GetComponent<CharacterInstanceComponent>().Traits.GetAllTraits()[TraitIndex]);
			return Localization.LocalizeString(Name, data.Actor, target, traitDefinition.Name);
		}

		protected override Interaction CreateInteractionInstance()
		{
			return new Social_CopyCatTraitInteraction();
		}

		public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
		{
			TraitComponent traits = actor.GetComponent<CharacterInstanceComponent>().Traits;
			if (traits == null)
			{
				return false;
			}
			// Any remaining ticks under CooldownKey for the actor block the social.
			if (CooldownTrackerComponent.GetCooldownRemainingTicks(actor, CooldownKey) > 0)
			{
				return false;
			}
			if (RelationshipComponent.GetRelationshipType(actor, target) != RelationshipTuning.RelationshipType.Best_Friend)
			{
				return false;
			}
			TraitComponent traits2 = target.GetComponent<CharacterInstanceComponent>().Traits;
			if (traits2 == null)
			{
				return false;
			}
			List<TraitType> allTraits = traits2.GetAllTraits();
			if (allTraits == null || allTraits.Count <= TraitIndex)
			{
				return false;
			}
			// The final answer is whether the chosen trait can join the actor's current traits;
			// base.Test is never called.
			return TraitComponent.CanAddTrait(traits.GetAllTraits(), allTraits[TraitIndex], false);
		}

		private class Social_CopyCatTraitInteraction : SocialA.SocialAInteraction
		{
			protected override void OnSocialSuccessful()
			{
				Social_CopyCatTrait obj = Definition as Social_CopyCatTrait;
				TraitComponent traits = Target.GetComponent<CharacterInstanceComponent>().Traits;
				// The trait list is read again at success time because it may have changed since
				// Test; any gap returns without opening the dialog.
				if (traits == null)
				{
					return;
				}
				List<TraitType> allTraits = traits.GetAllTraits();
				if (allTraits == null || allTraits.Count <= obj.TraitIndex)
				{
					return;
				}
				TraitType traitType = allTraits[obj.TraitIndex];
				if (!TraitComponent.CanAddTrait(mActorTraitComponent.GetAllTraits(), traitType, false))
				{
					return;
				}
				Services.UI.ShowWideItemDialog(new ReplaceTraitDialogController(Actor, traitType, obj.CooldownKey, obj.CooldownInHours));
			}
		}

		public class ReplaceTraitDialogController : SelectItemDialog.IController
		{
			/// <summary>
			/// Get on this reference is checked for null before use in both PopulateDialog and the
			/// accept path.
			/// </summary>
			private GameObjectRef mActorRef;

			private string mCooldownKey;

			private float mCooldownHours;

			private TraitType mReplacementTrait;

			/// <summary>
			/// Set only by MarkItemAsChosen; accepting while it equals TraitType.Unknown queues
			/// nothing.
			/// </summary>
			private TraitType mRemovedTrait;

			public ReplaceTraitDialogController(GameObject actor, TraitType replacementTrait, string cooldownKey, float cooldownHours)
			{
				mActorRef = new GameObjectRef(actor);
				mReplacementTrait = replacementTrait;
				mCooldownKey = cooldownKey;
				mCooldownHours = cooldownHours;
			}

			public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
			{
				return true;
			}

			public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
			{
				// The tag is the TraitType that PopulateDialog attached to the chosen row.
				mRemovedTrait = (TraitType)tag;
			}

			public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
			{
				// Returns true for every option; only ACCEPT with a chosen trait, a replacement
				// and a live actor acts.
				if (option == SelectItemDialog.Option.ACCEPT)
				{
					GameObject gameObject = mActorRef.Get();
					if (mRemovedTrait != TraitType.Unknown && mReplacementTrait != TraitType.Unknown && gameObject != null)
					{
						InteractionAssetDefinition changeTraitsInteraction = GlobalGameData.Tuning.ChangeTraitsInteraction;
						var data = new InteractionData(gameObject, gameObject, Interaction.InteractionPriority.USER_DIRECTED);
						var interactionInstance = changeTraitsInteraction.CreateAndSetupInstance(data) as ChangeTraits.ChangeTraitsInteraction;
						interactionInstance.TraitToRemove = mRemovedTrait;
						interactionInstance.TraitToAdd = mReplacementTrait;
						// AddNext's result gates the cooldown, so a swap that fails to queue
						// leaves the copy available again.
						if (gameObject.GetComponent<InteractionQueueComponent>().AddNext(interactionInstance, true))
						{
							CooldownTrackerComponent component = gameObject.GetComponent<CooldownTrackerComponent>();
							if (component != null && mCooldownHours > 0f)
							{
								component.AddCooldown(mCooldownKey, mCooldownHours);
							}
						}
					}
				}
				return true;
			}

			public void OnSortChanged(SelectItemDialog dialog)
			{
			}

			public void PopulateDialog(SelectItemDialog dialog)
			{
				GameObject gameObject = mActorRef.Get();
				if (gameObject == null)
				{
					return;
				}
				// One row per actor trait, each tagged with its trait, so the chosen row names the
				// trait to remove.
				List<TraitType> allTraits = gameObject.GetComponent<CharacterInstanceComponent>().Traits.GetAllTraits();
				foreach (TraitType item in allTraits)
				{
					var traitDefinition = Assets.Scripts.Components.Trait.TraitDefinition.GetTraitDefinition(item);
					dialog.AddItem(null, Localization.LocalizeString(traitDefinition.Name), Localization.LocalizeString(traitDefinition.Description), null, traitDefinition.Trait);
				}
			}

			public void SetupLabels(SelectItemDialog dialog)
			{
				dialog.CountColumnTitleLabel.text = "";
				dialog.ItemColumnTitleLabel.text = "Trait";
				dialog.Title.text = "Select Trait to Replace";
			}
		}
	}
}
