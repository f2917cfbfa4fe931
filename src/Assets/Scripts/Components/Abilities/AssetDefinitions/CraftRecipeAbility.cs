/*
 * Defines a crafting recipe ability as a data asset: the item it makes, how many, how long it
 * takes and which category it reports. Using it takes the ability cost first, then asks the
 * crafting service to queue the recipe, and refunds the cost if that request is refused. When the
 * asset leaves its own name or description empty, the produced item's text is used instead.
 */
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.Abilities.AssetDefinitions
{
    [CreateAssetMenu(fileName = "AbilityNameHere", menuName = "Catadel/Ability/Crafting Request", order = 1)]
    public class CraftRecipeAbility : UserlessAbility
    {
        public enum RecipeCategory
        {
            Unknown = 0,
            Cooking = 4,
            Smithing = 5
        }

        public RecipeCategory Category;

        public CatalogInfo ProducedItem;

        public int ProducedCount = 1;

        public float HoursToCraft = 1f;

        /// <summary>
        /// Reports the enum's explicit number, so Smithing gives 5 and Unknown gives 0.
        /// </summary>
        public override int AbilityCategory => (int)Category;

        public override string GetLocalizedName(GameObject user = null)
        {
            if (base.Name.IsEmpty)
            {
                return Localization.LocalizeString(ProducedItem.Name);
            }
            return base.GetLocalizedName(user);
        }

        public override string GetLocalizedDescription(GameObject user = null)
        {
            if (base.Description.IsEmpty)
            {
                return Localization.LocalizeString(ProducedItem.Description, user);
            }
            return base.GetLocalizedDescription(user);
        }

        /// <summary>
        /// Whether the recipe is learned depends on the town, not on the caller, so the argument is
        /// ignored. The debug flag makes every instance of this class count as learned.
        /// </summary>
        public override bool HasBeenLearned(GameObject unused)
        {
            if (Services.Town.Debug_LearnAllAbilities)
            {
                return true;
            }
            return TownMeetsProfRequirements();
        }

        public override bool FinalizeUse(GameObject user)
        {
            // The cost is taken before the request so that a refused craft can be undone by the
            // refund below. Without that refund, a failed request would leave the cost spent.
            if (!Cost.ConsumeCost())
            {
                return false;
            }
            if (!Services.Crafting.RequestCraft(this))
            {
                Cost.RefundCost(1);
                return false;
            }
            return true;
        }
    }
}
