/*
 * Lets the user choose which stored food an actor should eat. Test requires stocked food, a food
 * motive, a carrying posture and, for a container target, a registered container. RunImmediate
 * then opens an item dialog driven by PickFoodController, which lists the food in inventory,
 * records the clicked entry and, on accept, queues Continuation with that food.
 * GetBestScoringFoodFromStorage ranks the same inventory by each food's eat score for the given
 * actor.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
	public class PickEatTarget: ImmediateInteractionDefinition
	{
		public LocalizedString DialogCountColumnTitleLabel;
		public LocalizedString DialogItemColumnTitleLabel;
		public LocalizedString DialogTitle;
		public LocalizedString DialogAcceptButtonText;

		public EatEdibleFromStorage Continuation;

		#region ImmediateInteractionDefinition implementation
		public override void RunImmediate(GameObject actor, GameObject target)
		{
			Services.UI.ShowItemDialog(new PickFoodController(actor, target, this));
		}

		public override bool Test(GameObject actor, GameObject target)
		{
			ContainerComponent targetContainerComp = target.GetComponent<ContainerComponent>();
			// Targets without a ContainerComponent pass this check.
			if(targetContainerComp != null && !targetContainerComp.IsRegisteredContainer)
			{
				return false;
			}

			if(Services.InventoryManager.GetCount(InventoryItemType.FOOD) <= 0)
			{
				return false;
			}

			MotiveComponent motiveComponent = actor.GetComponent<MotiveComponent>();
			if(motiveComponent == null)
			{
				return false;
			}

			if(motiveComponent.GetMotiveData(Motive.FOOD) == null)
			{
				return false;
			}

			// The actor must have a PostureComponent here.
			if(!actor.GetComponent<PostureComponent>().HasTuningForPosture(PostureType.CARRYING_OBJECT))
			{
				return false;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// Returns the food with the highest eat score for the actor. Ties keep the first entry,
		/// and an empty inventory returns null.
		/// </summary>
		public static CatalogInfo GetBestScoringFoodFromStorage(GameObject actor)
		{
			List<KeyValuePair<CatalogInfo, int>> foodInventory = Services.InventoryManager.GetCanonicalsInInventory(InventoryItemType.FOOD);
			float bestScore = float.MinValue;
			CatalogInfo bestFoodInfo = null;
			foreach(KeyValuePair<CatalogInfo, int> data in foodInventory)
			{
				CatalogInfo canonical = data.Key;
				// Each canonical instance must carry a FoodDefinitionComponent.
				FoodDefinitionComponent food = canonical.CanonicalInstance.GetComponent<FoodDefinitionComponent>();
				float score = food.GetEatScore(actor);
				if(score > bestScore)
				{
					bestScore = score;
					bestFoodInfo = canonical;
				}
			}

			return bestFoodInfo;
		}

		#region internal classes
		private class PickFoodController: SelectItemDialog.IController
		{
			PickEatTarget mDef;
			/// <summary>
			/// Actor and target are held as GameObjectRefs and resolved only when the user accepts;
			/// if either is gone by then, nothing is queued.
			/// </summary>
			GameObjectRef mActorRef;
			GameObjectRef mTargetRef;
			CatalogInfo mChosenFoodCatalog = null;

			public PickFoodController(GameObject actor, GameObject target, PickEatTarget def)
			{
				mActorRef = new GameObjectRef(actor);
				mTargetRef = new GameObjectRef(target);
				mDef = def;
			}

			public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
			{
				return true;
			}

			public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
			{
				// The tag is the CatalogInfo passed to AddItem in PopulateDialog.
				mChosenFoodCatalog = (CatalogInfo)tag;
			}

			public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
			{
				// Accepting with no item marked does nothing.
				if (option == SelectItemDialog.Option.ACCEPT && mChosenFoodCatalog != null)
				{
					GameObject actor = mActorRef.Get();
					GameObject target = mTargetRef.Get();
					if (actor != null && target != null)
					{
						// The queued eat runs at USER_DIRECTED priority and carries the chosen
						// food. Continuation must build an EatEdibleFromStorageInteraction for the
						// assignment below to work.
						InteractionData data = new InteractionData(actor, target, Interaction.InteractionPriority.USER_DIRECTED);
						EatEdibleFromStorage.EatEdibleFromStorageInteraction nextInteraction = mDef.Continuation.CreateAndSetupInstance(data) as EatEdibleFromStorage.EatEdibleFromStorageInteraction;
						nextInteraction.ChosenFoodCatalog = mChosenFoodCatalog;
						actor.GetComponent<InteractionQueueComponent>().AddNext(nextInteraction, true);
					}
				}

				// Returns true for every option and outcome.
				return true;
			}

			public void OnSortChanged(SelectItemDialog dialog)
			{
			}

			public void PopulateDialog(SelectItemDialog dialog)
			{
				List<KeyValuePair<CatalogInfo, int>> foodInventory = Services.InventoryManager.GetCanonicalsInInventory(InventoryItemType.FOOD);
				foreach(KeyValuePair<CatalogInfo, int> data in foodInventory)
				{
					CatalogInfo canonical = data.Key;
					// The count column shows how many of that canonical are in inventory.
					dialog.AddItem(canonical.Icon, Localization.LocalizeString(canonical.Name), Localization.LocalizeString(canonical.Description), data.Value.ToString(), canonical);
				}
			}

			public void SetupLabels(SelectItemDialog dialog)
			{
				dialog.CountColumnTitleLabel.text = Localization.LocalizeString(mDef.DialogCountColumnTitleLabel);
				dialog.ItemColumnTitleLabel.text = Localization.LocalizeString(mDef.DialogItemColumnTitleLabel);
				dialog.Title.text = Localization.LocalizeString(mDef.DialogTitle);
				dialog.AcceptButtonData.ButtonText.text = Localization.LocalizeString(mDef.DialogAcceptButtonText);
			}
		}
		#endregion
	}
}
