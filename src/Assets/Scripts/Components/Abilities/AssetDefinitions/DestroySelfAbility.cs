/*
 * Removes the object the ability is used on, spawning its loot first when an enabled loot
 * component is present. An object under construction with no progress is removed at once; anything
 * else waits for a confirmation dialog. With RequireOneLeft set, the ability is offered only while
 * another placed object of the same catalog entry still exists.
 */
using System.Collections.Generic;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using ModelShark;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
	[CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/Destroy Self", order = 1)]
	public class DestroySelfAbility : AbilityAssetDefinition
	{
		public ConfirmDialog.Tuning ConfirmDialog;
		public string ConfirmDestroyDialogTitle;
		public string ConfirmDestroyDialogDescription;
		public bool RequireOneLeft;

		public override void TryUse(GameObject user)
		{
			IConstructableObject component = user.GetComponent<IConstructableObject>();
			if (component != null && component.PercentageCompleted <= 0f)
			{
				FinalizeUse(user);
				return;
			}
			ConfirmDialog.Show(delegate
			{
				FinalizeUse(user);
			});
		}

		public override bool CanBeUsed(GameObject user)
		{
			if (RequireOneLeft)
			{
				CatalogInfo catalog = Services.Catalog.GetCatalog(user);
				long objectId = Utils.GetObjectId(user);
				List<long> placedObjects = Services.Town.GetPlacedObjects(catalog.AssetPath);
				// Usable when more than one copy is placed, or when the single listed copy is a
				// different object from this one.
				if (placedObjects != null && (placedObjects.Count > 1 || placedObjects[0] != objectId))
				{
					return true;
				}
				return false;
			}
			return true;
		}

		public override bool FinalizeUse(GameObject user)
		{
			LootComponent component = user.GetComponent<LootComponent>();
			if (component != null && component.enabled)
			{
				component.RollAndInstantiateLoot(user.transform.position, 1f);
			}
			Utils.DestroyObjectSafe(user);
			return true;
		}
	}
}
