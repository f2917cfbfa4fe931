/*
 * Lets the player move or sell decorations from build mode. Using it switches the UI into target
 * selection with a private selector. Selecting a valid decoration moves it through a
 * DecorationPlacer in build mode, while a right click opens a sell confirmation. Accepting the
 * sale pays GoldPerDeco gold, plays effects and destroys the object. Targets must be sellable
 * decorations whose reference list, if any, is not in use.
 */
using Assets.Scripts.Components.Building;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Interactions;
using Assets.Scripts.Service;
using Assets.Scripts.UI.StateMachine;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
	[CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/MoveOrSellTarget", order = 1)]
	public class MoveOrSellTargetAbility : AbilityAssetDefinition, TargetSelector.ITargetSelectAbility
	{
		public LocalizedString InstructionTitle;

		public LocalizedString InstructionDesc;

		public LocalizedString SellConfirmTitle;

		public LocalizedString SellConfirmDescription;

		public Texture2D ValidTargetCursor;

		public Texture2D InvalidTargetCursor;

		public ParticleSystem SellParticles;

		public int GoldPerDeco = 1;

		public override bool CanBeUsed(GameObject user)
		{
			return true;
		}

		public override void TryUse(GameObject user)
		{
            Services.UI.TransitionToState(StateType.IN_TARGET_SELECT);
			// The state is read back after the transition, so the transition must have made the
			// target-select state current, or this cast gives null.
			InTargetSelectState obj = Services.UI.GetCurrentState() as InTargetSelectState;
			TargetSelector targetSelector = new MoveDecoTargetSelector(this, user, Utils.LayersMasks.GameObject);
            targetSelector.SetInstructions(InstructionTitle, InstructionDesc);
			obj.StartTargetSelection(targetSelector);
		}

		public bool CanTarget(GameObject user, GameObject mouseover, Vector3 location)
		{
			DecorationComponent component = mouseover.GetComponent<DecorationComponent>();
			if (component == null || !component.IsSellable)
			{
				return false;
			}
			// Objects without a ReferenceListComponent count as free to move or sell.
			ReferenceListComponent component2 = mouseover.GetComponent<ReferenceListComponent>();
			if (component2 != null && component2.IsInUse())
			{
				return false;
			}
			return true;
		}

		public override bool FinalizeUse(GameObject user)
		{
			return true;
		}

		public void SelectTargetAndFinalize(GameObject user, GameObject target, Vector3 location)
		{
            Services.UI.TransitionToState(StateType.IN_BUILD);
            InBuildState inBuildState = Services.UI.GetCurrentState() as InBuildState;
            ReferenceListComponent component = target.GetComponent<ReferenceListComponent>();
            if (component != null)
            {
                component.OnReset();
            }
            // The target itself, not a new object, is handed to the placer, so the existing
            // decoration is the one repositioned.
            inBuildState.StartObjectPlacement(new DecorationPlacer(target, null));
		}

		public void OnSell(GameObject target, bool accepted)
		{
			if (target != null && accepted)
			{
				CatalogInfo catalog = Services.Catalog.GetCatalog(target);
				// With no catalog entry the price defaults to 1. The price only decides whether
				// the sale goes ahead: zero or less returns here and keeps the object. The gold
				// added is GoldPerDeco regardless of the catalog price, e.g. 1 gold with the
				// default even if the catalog price is 10.
				int num = ((catalog != null) ? catalog.SellPricePerUnit : 1);
				if (num <= 0)
				{
                    return;
                }
                CatalogInfo representativeInventoryItem = CatalogInfo.GetRepresentativeInventoryItem(InventoryItemType.GOLD);
                Services.InventoryManager.AddItem(representativeInventoryItem, GoldPerDeco);
				if (SellParticles != null)
				{
					Object.Instantiate(SellParticles, target.transform.position, Quaternion.identity, null);
				}
				GlobalGameData.Instance.PlayUISound(GlobalGameData.Tuning.ShopSuccessSound);
				Utils.DestroyObjectSafe(target);
			}
		}

		public Texture2D GetValidTargetCursor(GameObject user)
		{
			return ValidTargetCursor;
		}

		public Texture2D GetInvalidTargetCursor(GameObject user)
		{
			return InvalidTargetCursor;
		}

		public void OnAttemptToSell(GameObject target)
		{
            // The confirm dialog calls OnSell with the target and whether the player accepted. The
            // description is formatted with GoldPerDeco, so the payout shown matches what OnSell
            // adds.
            Services.UI.ShowConfirmDialog(new GenericConfirmDialogController(target, Localization.LocalizeString(SellConfirmTitle, target), Localization.LocalizeString(SellConfirmDescription, target, GoldPerDeco), OnSell), false);
		}

		private class MoveDecoTargetSelector : TargetSelector
		{
			private MoveOrSellTargetAbility mMoveOrSellAbility;

			public MoveDecoTargetSelector(MoveOrSellTargetAbility ability, GameObject user, int layerMask = 0) : base(ability, user, layerMask)
			{
				mMoveOrSellAbility = ability;
			}

			public override bool Finalize(bool isRightClick)
			{
				// A right click goes to the sell confirmation and skips the base finalize.
				if (isRightClick)
				{
					mMoveOrSellAbility.OnAttemptToSell(mTarget);
					return false;
				}
				return base.Finalize(isRightClick);
			}

			public override StateType GetReturnToState()
			{
                return StateType.IN_BUILD;
			}
		}
	}
}
