using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.CharacterDescription
{
    /// <summary>
    /// A bare bones, minimal definition (essentially no MODs) of a character
    /// used for storing off and referencing options for Npc spawning.
    /// </summary>
    [PersistedClass]
    public class SimpleCharacterDescription
    {
        /// <summary>
        /// Represents which parts have variable values. Mostly this
        /// is for appearance based customization stuff like texture values, but
        /// it could in the future be used for scalars like nose size.
        /// </summary>
        public enum VariablePartType
        {
            UNKNOWN = 0,
            EAR_SHAPE,
            EYE_TEXTURE,
            BODY_BASE_TEXTURE,
            BODY_PATTERN_TEXTURE,
            BODY_BASE_COLOR,
            BODY_PATTERN_COLOR,
            EYE_COLOR,
            MOUTH_TEXTURE,
        }

        [Flags]
        public enum CharacterFlags
        {
            NONE = 0x00,                                    // No special flags.
            REPEATABLE = 0x01,                              // Can this character repeat in the game?
            SPECIAL = 0x02,                                 // Has a special battle cry / loads additional content.
            MAIN_CHARACTER = 0x04,                          // Major story character, can't be deleted.
            DEAD = 0x08,                                    // A dead character, that has no battle cry, just visuals.
            DESERTED = 0x10,                                // A deserted character, also no battle cry.
            VALID_FOR_INITIAL_VILLAGER = 0x20,              // Characters that can spawn at the start of the game.
            ANIMAL = 0x40,                                  // A Kanigit or other sort of non-humanoid that can be used as a character.
            MODIFIED = 0x80,                                // This instance has been changed from the default and needs to be instantiated.
            UNINSTANTIATED = 0x100,                         // This instance has serialized data that has yet to be applied.                                                            
            VALID_FOR_RANDOM = VALID_FOR_INITIAL_VILLAGER,   // Any custom character is considered a random villager!
        }

        [Flags]
        public enum Rarity
        {
            Unknown = 0x00,
            Common = 0x01,
            Uncommon = 0x02,
            Rare = 0x04,
            Epic = 0x08,
            Legendary = 0x10,
        }

        private const string kHeaderNameFullName = "Name";
        private const string kHeaderNameGender = "Gender";
        private const string kHeaderNameFlags = "Flags";
        private const string kHeaderNameHeadShape = "HeadShape";
        private const string kHeaderNameEyeTexture = "EyeTexture";
        private const string kHeaderNameMouthTexture = "MouthTexture";
        private const string kHeaderNameBodyTexture = "BodyTexture";
        private const string kHeaderNamePatternTexture = "PatternTexture";
        private const string kHeaderNameEyeColor = "EyeColor";
        private const string kHeaderNameBodyColor = "BodyColor";
        private const string kHeaderNamePatternColor = "PatternColor";

        private const string kHeaderRarity = "Rarity";
        private const string kHeaderProfession = "Profession";
        private const string kHeaderTraits = "Traits";

        private const char kTraitSplitChar = ';';

        private const string kDefaultHeadVariation = "kEarsDefault";

        private static Dictionary<char, CharacterFlags> kCharToCharacterFlagsMap = new Dictionary<char, CharacterFlags>()
        {
            { 'R', CharacterFlags.REPEATABLE },
            { 'S', CharacterFlags.SPECIAL },
            { 'M', CharacterFlags.MAIN_CHARACTER },
            { 'D', CharacterFlags.DEAD },
            { 'T', CharacterFlags.DESERTED },
            { 'V', CharacterFlags.VALID_FOR_INITIAL_VILLAGER },
            { 'A', CharacterFlags.ANIMAL },
       };

        private int mPremadeId;
        public int PremadeId { get { return mPremadeId; } }

        // CloneFrom is really an unfortunate name for this subroutine, but it's 
        // not ideal to override the default ReferenceEquals
        public void CloneFrom(SimpleCharacterDescription description)
        {
            this.FullName = description.FullName;
            this.IsFemale = description.IsFemale;
            this.Flags = description.Flags;
            this.Stats = (int[])description.Stats.Clone();

            if (description.Traits != null)
            {
                this.Traits = (TraitType[])description.Traits.Clone();
            }

            this.DefaultFaction = description.DefaultFaction;
            this.mVariablePartData = description.mVariablePartData != null ? new Dictionary<VariablePartType, string>(description.mVariablePartData) : null;
            this.CharRarity = description.CharRarity;
            this.InitialProfession = description.InitialProfession;
        }

        /// <summary>
        /// Adds the ability to override values that are in the customization UI.
        /// 
        /// Things like skin tone colors, traits, stats, etc.
        /// </summary>
        /// <param name="description">The customizer tool generated version.</param>
        public void OverrideFromCustomizer(SimpleCharacterDescription description)
        {
            this.mVariablePartData = description.mVariablePartData != null ? new Dictionary<VariablePartType, string>(description.mVariablePartData) : null;
            if (description.Traits != null)
            {
                this.Traits = (TraitType[])description.Traits.Clone();
            }
            if (description.Stats != null)
            {
                this.Stats = (int[])description.Stats.Clone();
                this.CharRarity = description.CharRarity;
            }
        }

        public SimpleCharacterDescription(int id)
        {
            mPremadeId = id;
        }

        #region Flag checks

        public bool HasFlag(CharacterFlags flag)
        {
            return ((this.Flags & flag) == flag);
        }

        public bool HasAnyFlag(CharacterFlags flagSet)
        {
            return ((this.Flags & flagSet) != 0);
        }

        public bool OnlyHasFlags(CharacterFlags flagSet)
        {
            return ((this.Flags | flagSet) == flagSet);
        }

        #endregion

        /// <summary>
        /// Builds up a custom value for the desired variable part.
        /// 
        /// This runs any time the character needs to generate native, non-premade data.
        /// </summary>
        public void AddVariablePartData(VariablePartType partType, string partData)
        {
            if (string.IsNullOrEmpty(partData))
            {
                return;  // Uses default calculated value.
            }
            if (mVariablePartData == null)
            {
                mVariablePartData = new Dictionary<VariablePartType, string>();
            }
            mVariablePartData[partType] = partData;
        }

        /// <summary>
        /// The return, if non-null, is the ButtonViewInfoData.Value for the desired variable
        /// setting as defined in the Character customization tuning file.
        /// </summary>
        public string GetPartData(VariablePartType partType)
        {
            if (mVariablePartData == null || !mVariablePartData.ContainsKey(partType))
            {
                return null; // Uses default calculated value.
            }
            return mVariablePartData[partType];
        }

        private Dictionary<VariablePartType, string> mVariablePartData;

        /// <summary>
        /// For Random Villager caching. The stat values for the character.
        /// </summary>
        public int[] Stats;

        /// <summary>
        /// The Rarity Type of a generated character.
        /// </summary>
        public Rarity CharRarity;

        /// <summary>
        /// The full name associated with this character.
        /// </summary>
        public string FullName;

        /// <summary>
        /// If true, the character is female, otherwise set to false;
        /// </summary>
        public bool IsFemale;

        /// <summary>
        /// Describes the special or key qualities of this character.
        /// </summary>
        public CharacterFlags Flags;

        /// <summary>
        /// The faction associated with this character if using pre-defined spawn types.
        /// </summary>
        public FactionManager.FactionType DefaultFaction;

        /// <summary>
        /// For a faster cached list of traits, this contains the list of TraitType ids.
        /// </summary>
        public TraitType[] Traits;

        /// <summary>
        /// For Debugging to show stats always.
        /// </summary>
        public bool ExtraInfoVisible = false;

        public ProfessionType InitialProfession;

        private static char[] kCommaSeparator = new char[] { ',' };

        /// <summary>
        /// Given a comma separated line from a character definition file, parses the 
        /// line out into the predefined columns, using headers. 
        /// </summary>
        /// <param name="characterLine">This line of characterLine separated values.</param>
        /// <param name="headers">The headers for columns for reference.</param>
        /// <returns>Desc Object for the giving CSV.</returns>
        public static SimpleCharacterDescription CreateFromString(
            string characterLine,
            string[] headers,
            int statsStartIndex,
            int numStats)
        {
            string[] characterParts = characterLine.Split(kCommaSeparator);
            SimpleCharacterDescription desc = new SimpleCharacterDescription(Int32.Parse(characterParts[0], System.Globalization.NumberStyles.HexNumber));
            for (int ii = 0; ii < headers.Length; ++ii)
            {
                string header = headers[ii];
                string value = characterParts[ii];

                switch (header)
                {
                    case kHeaderNameFullName:
                        desc.FullName = value;
                        break;
                    case kHeaderNameGender:
                        desc.IsFemale = value.Contains("F");
                        break;
                    case kHeaderNameFlags:
                        {
                            char[] characterFlags = value.ToCharArray();
                            for (int jj = 0; jj < characterFlags.Length; ++jj)
                            {
                                if (kCharToCharacterFlagsMap.ContainsKey(characterFlags[jj]))
                                {
                                    desc.Flags |= kCharToCharacterFlagsMap[characterFlags[jj]];
                                }
                                else
                                {
                                    Debug.LogWarning("Unable to parse Simple Character Description Flag " + characterFlags[jj]);
                                }
                            }
                        }
                        break;
                    case kHeaderNameHeadShape:
                        {
                            desc.AddVariablePartData(VariablePartType.EAR_SHAPE, value);
                        }
                        break;
                    case kHeaderNameEyeTexture:
                        {
                            desc.AddVariablePartData(VariablePartType.EYE_TEXTURE, value);
                        }
                        break;
                    case kHeaderNameBodyTexture:
                        {
                            desc.AddVariablePartData(VariablePartType.BODY_BASE_TEXTURE, value);
                        }
                        break;
                    case kHeaderNamePatternTexture:
                        {
                            desc.AddVariablePartData(VariablePartType.BODY_PATTERN_TEXTURE, value);
                        }
                        break;
                    case kHeaderNameEyeColor:
                        {
                            desc.AddVariablePartData(VariablePartType.EYE_COLOR, value);
                        }
                        break;
                    case kHeaderNameBodyColor:
                        {
                            desc.AddVariablePartData(VariablePartType.BODY_BASE_COLOR, value);
                        }
                        break;
                    case kHeaderNamePatternColor:
                        {
                            desc.AddVariablePartData(VariablePartType.BODY_PATTERN_COLOR, value);
                        }
                        break;
                    case kHeaderNameMouthTexture:
                        {
                            desc.AddVariablePartData(VariablePartType.MOUTH_TEXTURE, value);
                        }
                        break;
                    case kHeaderRarity:
                        {
                            int bit = 0;
                            if (!Int32.TryParse(value, out bit))
                            {
                                continue;
                            }
                            desc.CharRarity = (Rarity)(1 << bit);
                        }
                        break;
                    case kHeaderProfession:
                        {
                            if (string.IsNullOrEmpty(value))
                                continue;
                            try
                            {
                                desc.InitialProfession = (ProfessionType)Enum.Parse(typeof(ProfessionType), value, ignoreCase: true);
                            }
                            catch (Exception)
                            {
                                desc.InitialProfession = ProfessionType.Villager;
                            }
                        }
                        break;
                    case kHeaderTraits:
                        {
                            string[] traits = value.Split(kTraitSplitChar);
                            if (traits.Length == 0)
                                continue;
                            List<TraitType> parsedTraits = new List<TraitType>();
                            foreach (var trait in traits)
                            {
                                if (string.IsNullOrEmpty(trait.Trim()))
                                    continue;
                                try
                                {
                                    TraitType parsedTrait = (TraitType)Enum.Parse(typeof(TraitType), trait.Trim(), ignoreCase: true);
                                    if (!TraitComponent.CanAddTrait(parsedTraits, parsedTrait, true))
                                    {
                                        Debug.Log("Found bad trait for character " + desc.FullName);
                                    }
                                    parsedTraits.Add(parsedTrait);
                                }
                                catch (Exception ex)
                                {
                                    Debug.Log("Could not parse trait name " + trait.Trim() + ". error: " + ex);
                                }
                            }
                            desc.Traits = parsedTraits.ToArray();
                        }
                        break;
                }
            }

            desc.Stats = new int[numStats];
            for (int ii = 0; ii < numStats; ++ii)
            {
                int stat = 0;
                string value = characterParts[ii + statsStartIndex];
                if (int.TryParse(value, out stat))
                {
                    desc.Stats[ii] = stat;
                }
                else
                {
                    Debug.LogWarning(desc.FullName + ": Unable to parse " + value + " into an integer for stat index " + ii);
                }
            }

            return desc;
        }
    }

}
