/*
 * Describes a playable level and how its progress is read from save metadata. Each definition
 * registers under its scene name on load, which lets the static helpers turn a scene name into a
 * localized title or a level index, with fallbacks. The instance methods consult the save file's
 * per-level metadata to decide completion, whether to play the reveal animation and whether
 * prerequisite levels are done. GetTooltip builds the locked-level text from that.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.Localization;

namespace Assets.Scripts.Components.Tuning
{  
    [CreateAssetMenu(fileName = "LevelNamehere", menuName = "Catadel/LevelDef", order = 1)]
    public class LevelDefinition : AssetTuningDefinition
    {
        /// <summary>
        /// Keyed by SceneNameToLoad; if two levels share a scene name, only the one loaded last
        /// remains.
        /// </summary>
        public static Dictionary<string, LevelDefinition> sAllLevels = new ();
        
        public string SceneNameToLoad;
        public int LevelIndex;
        public LocalizedString Name;
        public LocalizedString Description;

        public LevelDefinition[] PrerequisiteLevels;
        public CharacterSpawnPoint.KnownCharacterPremadeId[] CharacterSlots;

        public bool IsDebug = false;

        public int MedianCompletionDays = 20;

        #region Static API
        /// <summary>
        /// Falls back to returning the scene name unchanged when no level is registered under it.
        /// </summary>
        public static string GetLocalizedLevelName(string levelName)
        {
            if (sAllLevels.TryGetValue(levelName, out LevelDefinition _level))
            {
                return Localization.LocalizeString(_level.Name, Array.Empty<object>());
            }

            return levelName;
        }

        /// <summary>
        /// Returns -1 for an unknown scene name.
        /// </summary>
        public static int GetLevelIndex(string levelName)
        {
            if (sAllLevels.TryGetValue(levelName, out LevelDefinition _level))
            {
                return _level.LevelIndex;
            }

            return -1;
        }
        #endregion
        
        #region AssetTuningDefinition
        public override void OnLoadedByResourceDB()
        {
            sAllLevels[SceneNameToLoad] = this;
            base.OnLoadedByResourceDB();
        }
        #endregion
        
        #region API
        public bool IsComplete(SaveFileMetaData saveFile)
        {
            // A level with no stored metadata counts as not completed.
            LevelMetaData _meta = saveFile.GetLevelMetaData(SceneNameToLoad, false);
            if (_meta == null)
            {
                return false;
            }

            return _meta.IsCompleted;
        }   
        
        public bool ShouldPlayRevealAnimation(SaveFileMetaData saveFile)
        {
            // With no metadata the level has never recorded its reveal, so the animation should
            // play.
            LevelMetaData _meta = saveFile.GetLevelMetaData(SceneNameToLoad, false);
            if (_meta == null)
            {
                return true;
            }

            return !_meta.PlayedRevealAnimation;
        }
        
        public void SetPlayedRevealAnimation(SaveFileMetaData saveFile)
        {
            // The result is written without a null check, so this lookup with true must yield
            // metadata, unlike the read-only checks above that pass false and handle null.
            LevelMetaData _meta = saveFile.GetLevelMetaData(SceneNameToLoad, true);
            _meta.PlayedRevealAnimation = true;
        }

        /// <summary>
        /// A null or empty prerequisite list counts as met; otherwise every listed level must
        /// itself be complete, with no recursion into their own prerequisites.
        /// </summary>
        public bool ArePrereqsMet(SaveFileMetaData saveFile)
        {
            if (PrerequisiteLevels != null && PrerequisiteLevels.Length > 0)
            {
                foreach (LevelDefinition prereq in PrerequisiteLevels)
                {
                    if (prereq.IsComplete(saveFile) == false)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when prerequisites are met. Otherwise it returns the needsPrereqs header
        /// followed by the localized name of every prerequisite, completed ones included, one per
        /// line. PrerequisiteLevels is non-empty whenever that branch runs, because ArePrereqsMet
        /// only fails for a non-empty list.
        /// </summary>
        public string GetTooltip(SaveFileMetaData saveFile,  string needsPrereqs)
        {
            if (!ArePrereqsMet(saveFile))
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(needsPrereqs);
                for(int i = 0; i < PrerequisiteLevels.Length; i++)
                {
                    builder.AppendLine(Localization.LocalizeString(PrerequisiteLevels[i].Name, Array.Empty<object>()));
                }
                
                return builder.ToString();
            }

            return null;
        }
        #endregion
    }
}
