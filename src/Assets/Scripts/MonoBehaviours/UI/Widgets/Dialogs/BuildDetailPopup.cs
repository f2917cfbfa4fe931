/*
 * Fills a build-detail popup from a placeable-object ability: its icon, name and description, a
 * requirements-not-met flag, a row of required-profession slots with an optional trait-unlock
 * slot, a row of cost slots, and build time, popularity and housing figures read from the placed
 * item's canonical instance. SetAbility is the only entry point, and each call rewrites every
 * slot, so one popup can be reused for another ability. Each slot row is filled in order by a
 * running index, and the slots after the last used one are hidden. Requirements or costs that do
 * not fit in the slot arrays are not shown.
 */
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts.Service;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    [DisallowMultipleComponent]
    public class BuildDetailPopup : MonoBehaviour
    {
        public bool CenterOverAbility;
        public Image Icon;
        public TextMeshProUGUI NameText;
        public TextMeshProUGUI DescriptionText;
        public GameObject RequirementsNotMetText;
        /// <summary>
        /// CostImages and CostTexts are parallel arrays indexed together, so CostTexts must be at
        /// least as long as CostImages.
        /// </summary>
        public Image[] CostImages;
        public TextMeshProUGUI[] CostTexts;
        /// <summary>
        /// RequiredProfImages and RequiredProfTexts are parallel in the same way, with
        /// RequiredProfImages setting the slot count.
        /// </summary>
        public Image[] RequiredProfImages;
        public TextMeshProUGUI[] RequiredProfTexts;
        public LocalizedString TraitUnlockRequirementMessage;

        public TextMeshProUGUI HousingProvided;
        public TextMeshProUGUI TimeToBuild;
        public TextMeshProUGUI Popularity;
        public Image HousingImage;
        public Image TimeToBuildImage;
        public Image PopularityImage;

        private UserlessPlaceObjectAbility mAbility;

        public void SetAbility(UserlessPlaceObjectAbility ability)
        {
            mAbility = ability;

            Icon.sprite = ability.Icon;
            NameText.text = ability.GetLocalizedName();
            DescriptionText.text = ability.GetLocalizedDescription();

            // Both checks are called with a null argument, and their results only drive the
            // RequirementsNotMetText toggle below.
            bool allRequirementsMet = ability.CanBeUsed(null);

            bool isLearned = ability.HasBeenLearned(null);
            // The message object is optional, so a prefab without it still works.
            if (RequirementsNotMetText != null)
            {
                // If not learned or is learned but requirements are not met with the current active professions in
                // the town, show the requirements not met message.
                RequirementsNotMetText.SetActive(!isLearned || !allRequirementsMet);
            }

            // The index is shared by the profession loop, the trait slot and the hide loop, so the
            // trait slot lands directly after the last profession slot.
            int i = 0;
            if (mAbility.ProfRequirements != null)
            {
                foreach (ProfessionRequirement requirement in mAbility.ProfRequirements)
                {
                    // Requirements beyond the available slots are dropped.
                    if (i >= RequiredProfImages.Length)
                    {
                        break;
                    }

                    // The slot's parent is switched on so that its icon and text show together.
                    // The hide loop below switches the same parent off.
                    RequiredProfImages[i].transform.parent.gameObject.SetActive(true);
                    ProfessionAssetDefinition profDef = ProfessionAssetDefinition.GetMainProfessionDef(requirement.ProfType);
                    // If no profession definition is found, the icon is cleared but the
                    // requirement text is still written.
                    RequiredProfImages[i].sprite = profDef != null ? profDef.Icon : null;
                    RequiredProfTexts[i].text = requirement.GetRequirementString();
                    ++i;
                }
            }

            // The trait slot needs a trait reward, a still-locked asset path and a free slot. For
            // example, with three slots and two profession requirements it goes in slot 2, but
            // with only two slots it is skipped.
            if (mAbility.TraitRequestReward != TraitType.Unknown
                && !GlobalGameData.Instance.CharactersData.IsUnlocked(mAbility.AssetPath)
                && i < RequiredProfImages.Length)
            {
                RequiredProfImages[i].transform.parent.gameObject.SetActive(true);
                var requiredTraitDef = TraitDefinition.GetTraitDefinition(mAbility.TraitRequestReward);
                RequiredProfImages[i].sprite = requiredTraitDef != null ? requiredTraitDef.Icon : null;
                // The trait's localized name is put into the unlock message, or an empty string if
                // the definition is missing. The message is always wrapped as an error string.
                string message = Localization.LocalizeString(TraitUnlockRequirementMessage,
                    requiredTraitDef != null ? Localization.LocalizeString(requiredTraitDef.Name) : string.Empty);
                RequiredProfTexts[i].text = Localization.WrapErrorString(message);
                ++i;
            }

            // Hides every slot that was not filled, so rows from an earlier ability do not remain
            // visible.
            for (; i < RequiredProfImages.Length; ++i)
            {
                RequiredProfImages[i].transform.parent.gameObject.SetActive(false);
            }

            var cost = mAbility.Cost;
            // Catalog costs fill slots first, then item costs continue from the same index.
            int currentCostIndex = 0;
            if (cost.CatalogCosts != null)
            {
                foreach (CatalogDataIntPair pair in cost.CatalogCosts)
                {
                    if (currentCostIndex >= CostImages.Length)
                    {
                        break;
                    }

                    // The owned count is compared with the required value. For example, owning 3
                    // against a cost of 5 shows "5" wrapped as an error, while owning 5 shows a
                    // plain "5".
                    int count = Services.InventoryManager.GetCount(pair.CatalogInfo);

                    CostImages[currentCostIndex].enabled = true;
                    CostImages[currentCostIndex].sprite = pair.CatalogInfo.Icon;
                    CostTexts[currentCostIndex].enabled = true;
                    string text = pair.Value.ToString();
                    CostTexts[currentCostIndex].text = count < pair.Value ? Localization.WrapErrorString(text) : text;
                    ++currentCostIndex;
                }
            }

            if (cost.ItemCosts != null)
            {
                foreach (ItemCountPair pair in cost.ItemCosts)
                {
                    if (currentCostIndex >= CostImages.Length)
                    {
                        break;
                    }

                    // An item cost is shown with the icon of its type's representative catalog
                    // entry, but the owned count is looked up by the item type itself.
                    CatalogInfo catalogInfoForInventoryType = CatalogInfo.GetRepresentativeInventoryItem(pair.ItemType);
                    int count = Services.InventoryManager.GetCount(pair.ItemType);

                    CostImages[currentCostIndex].enabled = true;
                    CostImages[currentCostIndex].sprite = catalogInfoForInventoryType.Icon;
                    CostTexts[currentCostIndex].enabled = true;
                    string text = pair.Count.ToString();
                    CostTexts[currentCostIndex].text = count < pair.Count ? Localization.WrapErrorString(text) : text;
                    ++currentCostIndex;
                }
            }

            for (int j = currentCostIndex; j < CostImages.Length; j++)
            {
                CostImages[j].enabled = false;
                CostTexts[j].enabled = false;
            }

            // The stats come from the catalog's canonical instance of the placed item, not from
            // any object placed in the world.
            GameObject placedItem = mAbility.PlacedItemCatalog.CanonicalInstance;
            var constructable = placedItem.GetComponent<IConstructableObject>();
            if (constructable != null)
            {
                // Minutes are rounded up to whole hours: 90 minutes gives 1.5, which becomes 2h,
                // 60 minutes gives 1h and 0 gives 0h.
                int hours = Mathf.CeilToInt(constructable.MinutesToConstruct * 1f / 60f);
                TimeToBuild.text = hours + "h";
                TimeToBuildImage.enabled = true;
            }
            else
            {
                TimeToBuild.text = string.Empty;
                TimeToBuildImage.enabled = false;
            }

            // Each stat below clears its text and hides its icon when the component is absent.
            var placedInstance = placedItem.GetComponent<IPlacedObjectInstance>();
            if (placedInstance != null)
            {
                Popularity.text = placedInstance.TownPopularityContribution.ToString();
                PopularityImage.enabled = true;
            }
            else
            {
                Popularity.text = string.Empty;
                PopularityImage.enabled = false;
            }

            var ownable = placedItem.GetComponent<OwnableObjectComponent>();
            // Housing is shown only for House ownership, and the number displayed is MaxOwners.
            if (ownable != null && ownable.Ownership == OwnableObjectComponent.OwnershipType.House)
            {
                HousingProvided.text = ownable.MaxOwners.ToString();
                HousingImage.enabled = true;
            }
            else
            {
                HousingProvided.text = string.Empty;
                HousingImage.enabled = false;
            }
        }
    }
}
