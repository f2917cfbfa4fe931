/*
 * A profession asset definition, created from the asset menu, that holds a profession's localized
 * text, icon, level settings, motives, equipment catalogs, default abilities, talent tree,
 * known-activity flags and added interactions. When OnLoadedByResourceDB runs, each non-apprentice
 * definition registers itself in a static map keyed by ProfType. GetMainProfessionDef and
 * GetAllMainProfessions read only that map, so they see a definition only after its hook has run.
 * AddProfessionMotives and RemoveProfessionMotives pass the same AddedMotives array to the
 * character's MotiveComponent, so the two calls are symmetric. FormatTooltip fills a
 * TooltipTrigger with this profession's name, description, icon and up to four abilities.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Professions.Talents;
using ModelShark;
using Assets.Scripts.Interactions;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Components.Abilities.AssetDefinitions;

namespace Assets.Scripts.Components.Professions
{
    [CreateAssetMenu(fileName = "ProfessionName", menuName = "Sylador/Profession")]
    public class ProfessionAssetDefinition : AssetTuningDefinition
    {
        /// <summary>
        /// Shared by every instance. Registration assigns through the indexer, so a later
        /// definition with the same ProfType replaces an earlier one instead of throwing.
        /// </summary>
        private static Dictionary<ProfessionType, ProfessionAssetDefinition> sMainProfessionMap = new Dictionary<ProfessionType, ProfessionAssetDefinition>();
        public ProfessionType ProfType;
        public UnityEngine.Localization.LocalizedString Name;
        public UnityEngine.Localization.LocalizedString IndefiniteArticleName;
        public UnityEngine.Localization.LocalizedString Description;
        public UnityEngine.Localization.LocalizedString Title;
        public Sprite Icon;
        public int SortOrdinal; //assets don't get loaded in a deterministic order and enums are often arbitrary, so instead provide a sort ordinal to display lists of professions in similar but independently adjustable ways.
        public bool AllowLevelUps;
        public int MaxLevel = 10;
        public bool IsApprenticeProfession = false;
        public MotiveDefinition[] AddedMotives;
        public EquipmentCatalogInfo[] InitialEquipmentCatalogs;
        public bool AlwaysDisplayHandEquipment;

        public AbilityAssetDefinition[] DefaultAbilities;
        public ProfTalentTree TalentTree;
        public RoutingComponent.WalkStyle GoHereWalkStyle = RoutingComponent.WalkStyle.Walk;

        [FlagsChecklist(typeof(ProfessionActivity))]
        public ProfessionActivity KnownActivities = ProfessionActivity.None;
        public ProfessionAssetDefinition LinkedProfession;

        public InteractionAssetDefinition[] AddedSoloInteractions;
        public InteractionAssetDefinition[] AddedInteractionsOnSelf;
        public UserlessAbility[] AddedTownAbilities;

        /// <summary>
        /// Returns true when the two flag sets share at least one bit. For a combined argument, one
        /// known activity is enough: asking for X|Z when X|Y is known gives true.
        /// </summary>
        public bool CanPerformActivity(ProfessionActivity activity)
        {
            return (KnownActivities & activity) != 0;
        }

        public void AddProfessionMotives(CharacterInstanceComponent character)
        {
            // The character must carry a MotiveComponent, because the result of GetComponent is
            // used without a null check.
            character.GetComponent<MotiveComponent>().AddMotives(AddedMotives);
        }

        public void RemoveProfessionMotives(CharacterInstanceComponent character)
        {
            character.GetComponent<MotiveComponent>().RemoveMotives(AddedMotives);
        }

        /// <summary>
        /// The Description text gets a trailing space. Abilities fill the sections "Ability1" to
        /// "Ability4" in array order, with a name and an icon for each.
        /// </summary>
        public void FormatTooltip(TooltipTrigger profTooltip, GameObject character)
        {
            profTooltip.SetText("TitleText", Localization.LocalizeString(Name));
            profTooltip.SetText("BodyText", Localization.LocalizeString(Description) + " ");
            if(Icon != null)
            {
                profTooltip.SetImage("ItemImage", Icon);
            }

            // A null or empty DefaultAbilities array hides the whole abilities section and leaves
            // the numbered sections alone.
            if (DefaultAbilities != null && DefaultAbilities.Length > 0)
            {
                profTooltip.TurnSectionOn("AbilitiesSection");
                
                int numAbilities = 0;
                // Only the first four abilities are shown. With six abilities, the sections
                // Ability1 to Ability4 are filled and the last two abilities never appear.
                for (int i = 0; i < DefaultAbilities.Length && i < 4; i++)
                {
                    numAbilities++;
                    string sectionName = "Ability" + (i + 1);
                    profTooltip.TurnSectionOn(sectionName);
                    profTooltip.SetText(sectionName, DefaultAbilities[i].GetLocalizedName(character));
                    profTooltip.SetImage(sectionName + "Icon", DefaultAbilities[i].Icon);
                }

                // numAbilities ends at min(Length, 4). With two abilities, Ability3 and Ability4
                // are turned off here, so entries from an earlier tooltip don't linger.
                for (int i = numAbilities; i < 4; i++)
                {
                    profTooltip.TurnSectionOff("Ability" + (i + 1));
                }
            }
            else
            {
                profTooltip.TurnSectionOff("AbilitiesSection");
            }
        }

        public override void OnLoadedByResourceDB()
        {
            // Apprentice professions are never registered, so main-profession lookups can't return
            // them.
            if (!IsApprenticeProfession)
            {
                sMainProfessionMap[ProfType] = this;
            }
        }

        /// <summary>
        /// Returns null when no non-apprentice definition for that type has registered.
        /// </summary>
        public static ProfessionAssetDefinition GetMainProfessionDef(ProfessionType profType)
        {
            ProfessionAssetDefinition profDef;
            if(sMainProfessionMap.TryGetValue(profType, out profDef))
            {
                return profDef;
            }

            return null;
        }

        public static IEnumerable<ProfessionAssetDefinition> GetAllMainProfessions()
        {
            // This is the dictionary's live Values collection in dictionary order. Callers sort by
            // SortOrdinal when display order matters.
            return sMainProfessionMap.Values;
        }
    }
}
