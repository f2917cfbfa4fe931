using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.CraftingManager;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Widgets.Dialog;
using System.Collections.Generic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


namespace Assets.Scripts.UI.Widgets
{
	/*
	 * TownCraftingPanel
	 * Window that displays all of the kCraftRecipe abilities of the town, and provides a UI
	 * for selecting one of them to queue up for crafting.
	 */
	[DisallowMultipleComponent]
	public class TownCraftingPanel : MonoBehaviour, IGlobalEventHandler,
		ItemDialogRow.IDialogOwner
	{
		public Button CraftingTabButton;
		public UserlessAbilityItemRow RowPrefab;
		public Transform Container;

		public bool ShouldToggleSelect { get { return false; } }

		public int MaxQueueItems = 4;
		[Header("Queue")]
		public CraftQueueRow QueueRowPrefab;
		public Transform CraftQueueContainer;
		List<UserlessAbilityItemRow> mRecipeRows = new List<UserlessAbilityItemRow>();
		List<CraftQueueRow> mCraftQueueRows = new List<CraftQueueRow>();

		private void Awake()
		{
			for (int i = 0; i < MaxQueueItems; i++)
			{
				// Create queue rows we will use. We'll hide ones we don't need.
				CraftQueueRow row = UnityEngine.Object.Instantiate<CraftQueueRow>(QueueRowPrefab, CraftQueueContainer);
				mCraftQueueRows.Add(row);
			}
		}

		private void Start()
		{
			Services.EventsManager.AddListener(GlobalEventType.kCraftRequestChanged, gameObject, 0);
			Services.EventsManager.AddListener(GlobalEventType.kGatherableChangedInInventory, gameObject, 0);
			Services.EventsManager.AddListener(GlobalEventType.kTownProfessionalsChanged, gameObject, 0);
			Services.EventsManager.AddListener(GlobalEventType.kNewTownAbilitiesDetected, gameObject, 0);
		}

        void OnEnable()
        {
            UpdateCells();
        }

		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			switch (eventType)
			{
				case GlobalEventType.kCraftRequestChanged:
					UpdateQueue();
					break;
				default:
					UpdateRecipes();
					UpdateTabAvailability();
					break;
			}
		}

		private UserlessAbilityItemRow GetInventoryRow(int index)
		{
			if (index < mRecipeRows.Count)
			{
				return mRecipeRows[index];
			}

			UserlessAbilityItemRow row = GameObject.Instantiate<UserlessAbilityItemRow>(RowPrefab, Container);
			row.SetOwner(this);

			mRecipeRows.Add(row);
			return row;
		}

		public void UpdateTabAvailability()
		{
			// Enable the crafting tab if we have any of these categories abillities
			bool craftingAvailable = false;
			foreach (CraftRecipeAbility.RecipeCategory category in Enum.GetValues(typeof(CraftRecipeAbility.RecipeCategory)))
			{
				if (Services.Town.HasAbilities((int)category))
				{
					craftingAvailable = true;
					break;
				}
			}

			CraftingTabButton.gameObject.SetActive(craftingAvailable);
		}

		private void UpdateCells()
		{
			UpdateRecipes();
			UpdateQueue();
			UpdateTabAvailability();
		}

		private void UpdateQueue()
		{
			int cellIndex = 0;

			List<CraftQueueItem> queueItems = Services.Crafting.GetQueueItems();

			foreach (CraftQueueRow row in mCraftQueueRows)
			{
				if (cellIndex < queueItems.Count)
				{
					CraftQueueItem data = queueItems[cellIndex];
					row.SetData(data);

					// This changes the active state only for the current gameObject
					// hierarchy so parent objects can be active
					row.gameObject.SetActive(true);
				}
				else
				{
					row.gameObject.SetActive(false);
				}

				cellIndex++;
			}
		}

		private void UpdateRecipes()
		{
			int cellIndex = 0;

			foreach (CraftRecipeAbility.RecipeCategory category in Enum.GetValues(typeof(CraftRecipeAbility.RecipeCategory)))
			{
				IEnumerable<UserlessAbility> abilities = Services.Town.GetAbilities((int)category);
				if (abilities == null)
				{
					continue;
				}

				List<UserlessAbility> sortedAbilities = new List<UserlessAbility>(abilities);
				sortedAbilities.Sort();

				foreach (UserlessAbility abilityDef in sortedAbilities)
				{
					UserlessAbilityItemRow row = GetInventoryRow(cellIndex);
					CraftRecipeAbility item = abilityDef as CraftRecipeAbility;

					ItemDialogRow.InteractionType type = item.HasBeenLearned(null)
						? ItemDialogRow.InteractionType.Interactable : ItemDialogRow.InteractionType.Disabled;

					string tooltip = item.GetTooltipDescription();
					if (item.CanBeUsed(null) == false && item.HasBeenLearned(null))
					{
						tooltip += "\n" + Localization.LocalizeError(GlobalGameData.Tuning.NotEnoughResources);
					}

					string producedCount = item.ProducedCount.ToString();

					// Set visuals
					row.SetData(item.Icon, UnityEngine.Color.white, item.GetLocalizedName(), tooltip, producedCount, item, type);
					row.TimeToBuild.text = item.HoursToCraft.ToString() + "h";

					row.gameObject.SetActive(true);
					cellIndex++;
				}
			}

			// Hide rows we don't use
			while (cellIndex < mRecipeRows.Count)
			{
				mRecipeRows[cellIndex].gameObject.SetActive(false);
				cellIndex++;
			}
		}

		public bool CanAddSelected(ItemDialogRow row)
		{
			// This can be called by the base even if one the custom items isn't selected. Do a null check
			CraftRecipeAbility item = row.ItemTag as CraftRecipeAbility;
			if (item != null)
			{
				return item.CanBeUsed(null);
			}
			return true;
		}

		public void OnItemSelected(ItemDialogRow row)
		{
			// This can be called by the base even if one the custom items isn't selected. Do a null check
			CraftRecipeAbility item = row.ItemTag as CraftRecipeAbility;
			if (item != null)
			{
				item.TryUse(null);
			}

			// Deselect others
			foreach (UserlessAbilityItemRow itemRow in mRecipeRows)
			{
				itemRow.Deselect();
			}
		}

		public void OnItemDeselected(ItemDialogRow row)
		{
		
		}

		public void OnItemMouseOver(ItemDialogRow row)
		{
		
		}
	}
}
