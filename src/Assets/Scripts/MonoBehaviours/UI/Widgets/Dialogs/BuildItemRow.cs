/*
 * Fills a build-menu row from a placeable ability. After the base row setup, it reads the
 * ability's canonical placed object to show build time, town popularity and housing capacity,
 * hiding each one when the object lacks the matching component. It then shows a lock badge when a
 * campaign save has not yet reached the ability's required level. UpdateData keeps the outline and
 * background sprite in step with the selection flag.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Abilities.AssetDefinitions;
using Assets.Scripts.Components.PlaceableObject;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.Dialog
{
    public class BuildItemRow : UserlessAbilityItemRow
    {
        public Outline SelectedOutline;
        public TextMeshProUGUI HousingProvided;
        public TextMeshProUGUI Popularity;
        public Image HousingImage;
        public Image PopularityImage;
        public Sprite SelectedBG;
        public Sprite UnSelectedBG;

        public GameObject LockedInLevelIndicator;
        public TextMeshProUGUI LockedInLevelLabel;
        public LocalizedString LockedInLevelErrorMessage;

        public override void SetData(Sprite icon, Color color, string name, string description, string count, object tag,
            InteractionType interactionState)
        {
            base.SetData(icon, color, name, description, count, tag, interactionState);

            var ability = mTag as UserlessPlaceObjectAbility;
            // The three stat readouts are only filled when the row has a TimeToBuild label, so
            // rows without it skip all the component lookups.
            if (TimeToBuild != null)
            {
                GameObject placedItem = ability.PlacedItemCatalog.CanonicalInstance;
                var constructable = placedItem.GetComponent<IConstructableObject>();
                if (constructable != null)
                {
                    // Integer division truncates, so 90 minutes shows as "1h" and anything under
                    // 60 minutes shows as "0h".
                    int hours = constructable.MinutesToConstruct / 60;
                    TimeToBuild.text = hours + "h";
                    TimeToBuildImage.enabled = true;
                }
                else
                {
                    TimeToBuild.text = string.Empty;
                    TimeToBuildImage.enabled = false;
                }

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
                // Housing capacity is shown only for objects owned as houses; every other
                // ownership type leaves the label blank.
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

            if (LockedInLevelIndicator != null)
            {
                bool isCampaign = GlobalGameData.Instance.CurrentSaveMetaData.Mode == GameMode.Campaign;
                bool hasLevelRequirement = ability.RequiredCampaignLevel > 0;
                // All three conditions must hold. For example, a required level of 3 with
                // LevelIndex 2 shows the badge, while LevelIndex 3, a required level of 0 or a
                // non-campaign mode hides it.
                if (isCampaign && hasLevelRequirement && Services.Persistence.LevelIndex < ability.RequiredCampaignLevel)
                {
                    LockedInLevelLabel.text = Localization.LocalizeString(
                        LockedInLevelErrorMessage, ability.RequiredCampaignLevel);
                    LockedInLevelIndicator.SetActive(true);
                }
                else
                {
                    LockedInLevelIndicator.SetActive(false);
                }
            }
        }

        protected override void UpdateData()
        {
            base.UpdateData();

            if (SelectedOutline != null)
            {
                SelectedOutline.enabled = mIsSelected;
            }
            // Selected rows get SelectedBG and all others get UnSelectedBG, and this is reapplied
            // on every refresh.
            BackgroundImage.sprite = mIsSelected ? SelectedBG : UnSelectedBG;
        }
    }
}
