/*
 * Provides the shared base for ability assets: a localized name and description, an icon, a sort
 * ordinal and default tooltip filling that subclasses can override. Using an ability goes through
 * TryUse, which by default calls straight into the subclass's FinalizeUse. Each concrete ability
 * supplies CanBeUsed and FinalizeUse itself. ItemCountPair pairs an inventory item type with a
 * count and sorts by item type alone.
 */
using System;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using ModelShark;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Abilities
{
    public abstract class AbilityAssetDefinition : AssetTuningDefinition, IComparable
    {
        // Defining
        public LocalizedString Name;
        public LocalizedString Description;
        public Sprite Icon;
        /// <summary>
        /// Sort key read by CompareTo. Larger values sort earlier, so the default of 100 places an
        /// ability after any ability with a higher ordinal.
        /// </summary>
        public int Ordinal = 100;
        public bool AvailableInGroup;
        public bool RepeatedlyUpdateAvailability;

        public virtual string GetLocalizedName(GameObject user = null)
        {
            return Localization.LocalizeString(Name, user);
        }

        public virtual string GetLocalizedDescription(GameObject user = null)
        {
            return Localization.LocalizeString(Description, user);
        }

        /// <summary>
        /// Fills tooltip slots by key and always hides the stats section. The time-out section is
        /// shown only for IHasCooldown abilities whose expiry time for this user and AssetPath is
        /// positive, and it shows that raw value as text.
        /// </summary>
        public virtual void FormatTooltip(GameObject user, TooltipTrigger tooltip)
        {
            tooltip.SetText("TitleText", GetLocalizedName(user));
            tooltip.SetText("SubTitle", " ");
            tooltip.SetText("BodyText", GetLocalizedDescription(user));
            tooltip.SetImage("ItemImage", Icon);
            tooltip.TurnSectionOff("StatsSection");
            if(this is IHasCooldown)
            {
                long expiryTime = CooldownTrackerComponent.GetCooldownExpireTime(user, AssetPath);
                if(expiryTime > 0)
                {
                    tooltip.TurnSectionOn("TimeOutSection");
                    tooltip.SetText("TimeOut", expiryTime.ToString());
                }
                else
                {
                    tooltip.TurnSectionOff("TimeOutSection");
                }
            }
            else
            {
                tooltip.TurnSectionOff("TimeOutSection");
            }
        }

        public abstract bool CanBeUsed(GameObject user);

        /// <summary>
        /// The default does not call CanBeUsed and discards FinalizeUse's result. A subclass that
        /// needs a check before use overrides this method.
        /// </summary>
        public virtual void TryUse(GameObject user)
        {
            FinalizeUse(user);
        }

        public virtual bool HasBeenLearned(GameObject user)
        {
            return true;
        }

        public abstract bool FinalizeUse(GameObject user);

        /// <summary>
        /// Compares the other ordinal against this one, so the order is descending. For this
        /// Ordinal 200 against 100, 100.CompareTo(200) is -1 and this ability sorts first. Objects
        /// that are not ability definitions compare as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            AbilityAssetDefinition def = obj as AbilityAssetDefinition;

            if (def != null)
            {
                return def.Ordinal.CompareTo(Ordinal);
            }
            return 0;
        }
    }

    [Serializable]
    public class ItemCountPair : IComparable
    {
        public InventoryItemType ItemType;
        public int Count;
        /// <summary>
        /// Count is ignored, so pairs of the same item type compare equal. Any argument that is not
        /// an ItemCountPair makes the cast throw.
        /// </summary>
        public int CompareTo(object obj)
        {
            ItemCountPair pair = (ItemCountPair)obj;
            return ItemType.CompareTo(pair.ItemType);
        }
    }

}
