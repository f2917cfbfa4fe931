using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Components.CharacterDescription
{
    /// <summary>
    /// A Collection of SimpleCharacterDescriptions that contain cached information for predetermined characters.
    /// This could cover most of the main characters, what the villagers are supposed
    /// to look like, or other miscellaneous characters that are defined in a file.
    /// </summary>
    public class PredefinedCharacterSet
    {
        private Dictionary<int, SimpleCharacterDescription> mSimpleCharacterDefinitions = new Dictionary<int, SimpleCharacterDescription>();
        /// <summary>
        /// This is the column of the first header field starting with "#". It is set once and kept
        /// for later loads.
        /// </summary>
        private int mStatsStartIndex = -1;
        /// <summary>
        /// Ids that may be handed out as random characters, whether generated or loaded from file.
        /// </summary>
        private HashSet<int> mAllRandomIds = new HashSet<int>();

        private static char[] kCommaSeparator = new char[] { ',' };
        /// <summary>
        /// "\r\n" comes first so CRLF files split without leaving a trailing '\r' on each line.
        /// </summary>
        private static string[] kLineSeparators = new string[] { "\r\n", "\n" };

        public Stats.StatType[] PredefinedStats { get; private set; }

        public const string kStatFieldNamePrefix = "#";

        /// <summary>
        /// Gets the basic, cheap description for a character. This is not for placing in the world,
        /// but for doing things like navigating the timeline.
        /// </summary>
        /// <param name="id">Id of the character to look up</param>
        /// <returns>Description containing top level info.</returns>
        public SimpleCharacterDescription GetDescription(int id)
        {
            SimpleCharacterDescription desc;
            if (mSimpleCharacterDefinitions.TryGetValue(id, out desc))
            {
                return desc;
            }
            return null;
        }

        public void AddRandomlyGeneratedCharacter(SimpleCharacterDescription def)
        {
            // Dictionary.Add throws if this PremadeId is already present.
            mSimpleCharacterDefinitions.Add(def.PremadeId, def);
            mAllRandomIds.Add(def.PremadeId);
        }

        /// <summary>
        /// Returns a snapshot list, checked against used ids at the time of the call.
        /// </summary>
        public IEnumerable<int> GetUnusedRandomIds()
        {
            List<int> ids = new List<int>();
            foreach (int randomId in mAllRandomIds)
            {
                if (!GlobalGameData.Instance.CharactersData.IsPremadeIdUsed(randomId))
                {
                    ids.Add(randomId);
                }
            }
            return ids;
        }

        public void LoadFromFile(string characterFile, FactionManager.FactionType defaultFaction)
        {
            string[] characterFileLines = characterFile.Split(kLineSeparators, StringSplitOptions.RemoveEmptyEntries);
            string[] headerFields = characterFileLines[0].Split(kCommaSeparator);

            List<Stats.StatType> stats = new List<Stats.StatType>();
            for (int ii = 0; ii < headerFields.Length; ++ii)
            {
                // Stat columns must be contiguous. The scan stops at the first non-"#" field after
                // them.
                if (headerFields[ii].StartsWith(kStatFieldNamePrefix))
                {
                    if (mStatsStartIndex < 0)
                    {
                        mStatsStartIndex = ii;
                    }
                    // Resolve the identifying stat names to stat types, for the future.
                    string statName = headerFields[ii].ToUpper().Substring(1);
                    try
                    {
                        stats.Add((Stats.StatType)Enum.Parse(typeof(Stats.StatType), statName));
                    }
                    catch (Exception ex)
                    {
                        // A stat name that fails to parse is logged and skipped rather than
                        // aborting the load.
                        Debug.LogWarning("Unable to parse stat name " + statName + ". Error = " + ex);
                    }
                }
                else if (mStatsStartIndex >= 0)
                {
                    // Past stats!
                    break;
                }
            }

            this.PredefinedStats = stats.ToArray();

            for (int ii = 1; ii < characterFileLines.Length; ++ii)
            {
                SimpleCharacterDescription simpleDefinition = SimpleCharacterDescription.CreateFromString(characterFileLines[ii], headerFields, mStatsStartIndex, PredefinedStats.Length);
                if (simpleDefinition != null)
                {
                    simpleDefinition.DefaultFaction = defaultFaction;
                    // Add throws on a PremadeId that is already defined, including one from an
                    // earlier file.
                    mSimpleCharacterDefinitions.Add(simpleDefinition.PremadeId, simpleDefinition);
                    // Only rows whose flags are solely VALID_FOR_INITIAL_VILLAGER, and whose id is
                    // not already used, join the random pool.
                    if (simpleDefinition.OnlyHasFlags(SimpleCharacterDescription.CharacterFlags.VALID_FOR_INITIAL_VILLAGER) &&
                        !GlobalGameData.Instance.CharactersData.IsPremadeIdUsed(simpleDefinition.PremadeId))
                    {
                        mAllRandomIds.Add(simpleDefinition.PremadeId);
                    }
                }
            }
        }
    }
}
