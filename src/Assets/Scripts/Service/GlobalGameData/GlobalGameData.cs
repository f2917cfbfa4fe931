/*
 * Keeps one persistent game-data object that holds the current save's metadata and characters in
 * memory and moves them to and from disk through a working "scratch" save folder. Loading copies a
 * named save folder over scratch, then deserializes metadata and characters from scratch. Saving
 * runs as a coroutine that writes characters, level data and metadata into scratch and then copies
 * scratch to the named folder. A copy of the characters file kept in scratch lets a level restart
 * swap the earlier characters back in. Save listing reads each folder's metadata into a cached
 * dictionary and deletes folders whose save version is not accepted.
 */
using UnityEngine;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.Components;
using Cinemachine;
using Unity.Cloud.UserReporting;


namespace Assets.Scripts.Service
{
    /// <summary>
    /// Duplicates on other objects are handled in Awake instead: a second instance destroys its own
    /// GameObject, so sInstance stays on the first one that woke.
    /// </summary>
    [DisallowMultipleComponent]
    public class GlobalGameData : MonoBehaviour
    {
        /// <summary>
        /// Folder name of the working save. Every load reads from it and every save writes into it
        /// first, so named saves are copies of this folder.
        /// </summary>
        public const string kScratchSaveName = "scratch";
        /// <summary>
        /// Level data files are named as level name plus this suffix by ConvertLevelNameToFileName,
        /// so a level named "Town" is stored as "Town.lvl" inside the save folder.
        /// </summary>
        public const string kLevelFileSuffix = ".lvl";
        public const string kMetaDataFileName = "metadata.bin";
        public const string kCharacterDataFileName = "characters.bin";
        /// <summary>
        /// Copy of the characters file, made by GenerateRestartLevelFiles and moved back over the
        /// characters file by PreRestartCurrentLevel.
        /// </summary>
        public const string kRestartCharacterDataFileName = "restartCharacters.bin";
        public const string kCharacterBackupFileName = "backupCharacters.bin";
        /// <summary>
        /// Written into scratch during a save. It is deleted before each capture, so its existence
        /// on disk is what signals that the new capture has finished.
        /// </summary>
        public const string kSaveScreenShotName = "screenshot.png";
        public const string kSaveZipSuffix = ".csf";
        /// <summary>
        /// ExportCharacter appends this to the exported character's file name.
        /// </summary>
        public const string kCharacterExportFileSuffix = ".ccc";

        /// <summary>
        /// Set by the first Awake to run and never replaced, because later instances destroy
        /// themselves before reaching any assignment.
        /// </summary>
        private static GlobalGameData sInstance;
        /// <summary>
        /// Filled in Awake from components on the same GameObject; null until that Awake has run.
        /// </summary>
        private static TuningService sTuning;
        private static OptionsManager sOptions;

        /// <summary>
        /// When set, Awake loads DebugLoadSaveFileName right after startup, which by default is the
        /// scratch folder.
        /// </summary>
        public bool LoadDebugSave;
        public string DebugLoadSaveFileName = kScratchSaveName;
        /// <summary>
        /// Applied to fresh metadata in Awake and ResetCurrentSave; StartNewGame then overrides it
        /// with its own argument.
        /// </summary>
        [EnumNoFlags]
        public GameDifficulty DefaultDifficulty = GameDifficulty.Easy;

        public AutoQuality AutoQualityScript;

        /// <summary>
        /// Both objects are replaced wholesale by loads and resets, so a caller that kept a
        /// reference from CurrentSaveMetaData or CharactersData before then still holds the old
        /// object.
        /// </summary>
        private SaveFileMetaData mCurrentSaveMetaData = new SaveFileMetaData();
        private CharactersSaveData mCharactersData = new CharactersSaveData();

        public bool Debug_FailSave = false;

        /// <summary>
        /// Null means the state has no named save folder behind it. It is set by loading a named
        /// save, by OverrideCurrentSave and SaveAsNewFile, or by matching the scratch timestamp
        /// after a scratch load.
        /// </summary>
        private string mCurrentSaveFileName = null;
        /// <summary>
        /// Non-null while a save coroutine is running; SaveGameToFileName clears it in both its
        /// failure path and its finally block.
        /// </summary>
        private Coroutine mSaveCoroutine = null;
        public delegate void OnSaveComplete(bool success);
        /// <summary>
        /// Invoked with the outcome of each save attempt that gets past the in-progress check. A
        /// save rejected because another one is running does not invoke it.
        /// </summary>
        public OnSaveComplete SaveCallbacks;

        /// <summary>
        /// Cache of valid save metadata keyed by folder name. It stays null until the first
        /// GetAllSaveFiles call, and DeleteSaveFile removes entries from it.
        /// </summary>
        private Dictionary<string, SaveFileMetaData> mAllSaves = null;

        public static GlobalGameData Instance
        {
            get { return sInstance; }
        }
        public static TuningService Tuning
        {
            get { return sTuning; }
        }

        public static OptionsManager Options
        {
            get { return sOptions; }
        }

        public string CurrentSaveFileName
        {
            get { return mCurrentSaveFileName; }
        }

        public SaveFileMetaData CurrentSaveMetaData
        {
            get 
            {
                return mCurrentSaveMetaData;
            }
        }

        public CharactersSaveData CharactersData
        {
            get
            {
                return mCharactersData;
            }
        }

        /// <summary>
        /// Set to true by GetAllSaveFiles when a valid save has a completed level; nothing in this
        /// class sets it back to false.
        /// </summary>
        public bool IsNewGamePlusAvailable
        {
            get; private set;
        }

        public bool SaveInProgress
        {
            get { return mSaveCoroutine != null; }
        }


        /// <summary>
        /// The duplicate check comes first so a second instance returns before touching any shared
        /// service. The surviving instance then initializes utilities, tuning, options, the Steam
        /// flag, localization and the resource database in that order, and only after that can the
        /// debug save load.
        /// </summary>
        void Awake()
        {

            //ensure only one global game data exists
            if (sInstance == null)
            {
                sInstance = this;//set the instance
                // Only the first instance sets the default difficulty; a duplicate never reaches
                // this line.
                mCurrentSaveMetaData.Difficulty = DefaultDifficulty;
            }
            else if (sInstance != this)//be destroyed if things are created
            {
                // Destroying the whole GameObject also removes the duplicate's TuningService and
                // OptionsManager, and the return keeps the static references on the first
                // instance's components.
                Destroy(gameObject);
                return;
            }

            //utils init is safe to call multiple times
            Utils.Init();

            //tuning manager needs to exist on all instances
            sTuning = GetComponent<TuningService>();
            // GetComponent returns null when no TuningService is on this GameObject, and this call
            // would then throw, so the component must sit alongside this one.
            sTuning.Init();

            sOptions = GetComponent<OptionsManager>();
            sOptions.Init();

            // The array includes the executable path as its first element. Only an argument
            // exactly equal to "steam", compared case-sensitively, turns Steam use on.
            string[] commandLine = Environment.GetCommandLineArgs();
            foreach (string command in commandLine)
            {
                if (command == "steam")
                {
                    SteamManager.s_UseSteam = true;
                }
            }

            // This branch only logs; no Steam initialization is started here.
            if (SteamManager.s_UseSteam && !SteamManager.Initialized)
            {
                Debug.Log("Attempting to start steam manager");
            }

            Localization.Init();

            //dontdestroyonload
            DontDestroyOnLoad(gameObject);

            //initialize resource DB
            ResourceDB.Initialize(forceNoCachedReadWrite: false);
            if (LoadDebugSave)
            {
                // The return value is ignored, so only the save state is loaded; no level is
                // started from here.
                LoadSaveFile(DebugLoadSaveFileName);
            }

            Debug.Log("app version is " + Application.version);
        }

        
        /// <summary>
        /// Shuts down the shared services once, when the application quits, because this object
        /// lives for the whole session.
        /// </summary>
        void OnApplicationQuit()
        {
            Services.ShutDown();
        }

        #region UI Jingle/sfx code
        public AudioSource UISFXSource;
        public AudioSource UIJingleSource;

        public void PlayUISound(AudioClip sound)
        {
            // PlayOneShot lets several UI sounds overlap on the same source.
            UISFXSource.PlayOneShot(sound);
        }

        public void PlayUIJingle(AudioClip sound)
        {
            // Setting the clip and calling Play replaces any jingle already playing, so only one
            // jingle is heard at a time.
            UIJingleSource.clip = sound;
            UIJingleSource.Play();
        }
        #endregion

        #region Managing Saves

        /// <summary>
        /// Puts the in-memory state back to a blank campaign with the default difficulty and no
        /// save folder name. It does not touch anything on disk.
        /// </summary>
        public void ResetCurrentSave()
        {
            mCurrentSaveMetaData = new SaveFileMetaData();
            mCurrentSaveMetaData.Difficulty = DefaultDifficulty;
            mCurrentSaveMetaData.Mode = GameMode.Campaign;
            
            //erase the current save file name
            mCurrentSaveFileName = null;
            mCharactersData = new CharactersSaveData();

            //destroy all children
            foreach (Transform child in transform)
            {
                // Destroy takes effect at the end of the frame, so the children still exist for
                // the rest of the current frame.
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Starts new game
        /// </summary>
        public void StartNewGame(GameMode gameMode, GameDifficulty difficulty)
        {
            // The reset sets Campaign mode and the default difficulty, and the next two lines
            // overwrite both with the caller's choices.
            ResetCurrentSave();

            mCurrentSaveMetaData.Mode = gameMode;
            mCurrentSaveMetaData.Difficulty = difficulty;
        }

        //Deletes a save file
        public void DeleteSaveFile(string saveFolderName)
        {
            // A null name is ignored. Any other name first leaves the cache, with OnDeleted called
            // on its metadata, even when the folder is missing or the disk delete fails
            // afterwards.
            if (saveFolderName == null)
            {
                return;
            }

            if (mAllSaves != null && mAllSaves.ContainsKey(saveFolderName))
            {
                mAllSaves[saveFolderName].OnDeleted();
                mAllSaves.Remove(saveFolderName);
            }

            string savesFolderPath = Utils.Constants.GetFullSaveGameDirectoryPath();
            string saveFolderPath = savesFolderPath + "/" + saveFolderName;
            
            if (!Directory.Exists(saveFolderPath))
            {
                return;
            }

            try
            {
                // Recursive delete removes the level files, screenshot and metadata together; a
                // failure is logged and not rethrown.
                Directory.Delete(saveFolderPath, recursive: true);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to delete save " + saveFolderName + ". error: " + e);
            }
        }

        /// <summary>
        /// Zips the scratch folder into a timestamped file in the saves folder and attaches the
        /// zip's bytes to the report. The zip file stays in the saves folder, and GetAllSaveFiles
        /// only scans directories, so it never shows up as a save.
        /// </summary>
        public void AttachScratchSaveToUserReport(UserReport report)
        {
            string savesFolderPath = Utils.Constants.GetFullSaveGameDirectoryPath();
            string saveFolderPath = savesFolderPath + "/" + kScratchSaveName;

            string zipFileName = "UserReportSave" + System.DateTime.Now.ToString("MM_dd_yy_Hmmss") + ".zip";
            string zipPath = savesFolderPath + "/" + zipFileName;

            lzip.compressDir(saveFolderPath, 9, zipPath, true, null, false, 0);

            try
            {
                byte[] zipBytes = File.ReadAllBytes(zipPath);
                // If the zip cannot be read, the warning below is logged and the report goes out
                // without a save attachment.
                report.Attachments.Add(new UserReportAttachment("Save File", zipFileName, "application/zip", zipBytes));
            }
            catch (Exception e)
            {
                Debug.LogWarning("Failed to attach save file to user report. Exception " + e);
            }
        }

        //Initiates the save loading process
        //returns true if user should initiate loading the level this save file was on
        public bool LoadSaveFile(string saveFolderName)
        {
            if (saveFolderName == null)
            {
                return false;
            }

            string savesFolderPath = Utils.Constants.GetFullSaveGameDirectoryPath();
            string saveFolderPath = savesFolderPath + "/" + saveFolderName;


            if (!Directory.Exists(saveFolderPath))
            {
                return false;
            }

            BinaryFormatter lFormatter = null;
          
            FileStream lOutStream = null;

            //load the save data
            try
            {
                string scratchSavePath = Utils.Constants.GetFullSaveGameDirectoryPath() + "/" + kScratchSaveName;


                //if loading a save that isn't the scratch save, destroy current scratch save, and copy this save to the scratch
                if (!saveFolderName.Equals(kScratchSaveName))
                {
                    mCurrentSaveFileName = saveFolderName;

                    //blow away the old scratch save data
                    if (Directory.Exists(scratchSavePath))
                    {
                        Directory.Delete(scratchSavePath, true);
                    }

                    //copy the save to the current
                    FileSystemUtils.CopyDirectory(saveFolderPath, scratchSavePath);
                }
                else
                {
                    mCurrentSaveFileName = null;
                }
                
                // The same surrogate selector and persistence context are used on the save side;
                // the binder is set here for reading, to resolve serialized types back into
                // current ones.
                lFormatter = new BinaryFormatter(new PersistenceSurrogateSelector(new StreamingContext(StreamingContextStates.Persistence)),
                  new StreamingContext(StreamingContextStates.Persistence));
                lFormatter.Binder = new PersistenceSerializationBinder();

                //load the meta data first
                lOutStream = File.Open(scratchSavePath + "/" + kMetaDataFileName, FileMode.Open);
                mCurrentSaveMetaData = (SaveFileMetaData)lFormatter.Deserialize(lOutStream);
                // For a scratch load this is still null here; it is filled in by the timestamp
                // match below.
                mCurrentSaveMetaData.FolderName = mCurrentSaveFileName;
                lOutStream.Close();
                lOutStream = null;

                //open the characters 
                lOutStream = File.Open(scratchSavePath + "/" + kCharacterDataFileName, FileMode.Open);
                mCharactersData = (CharactersSaveData)lFormatter.Deserialize(lOutStream);
                lOutStream.Close();
                lOutStream = null;

                //set current save file
                if (mCurrentSaveFileName == null)
                {
                    // GetMatchingSaveFile forces a rescan of every save folder and returns a
                    // non-scratch folder with the same timestamp and active level, or null if none
                    // exists, in which case the state stays unnamed.
                    mCurrentSaveFileName = GetMatchingSaveFile(mCurrentSaveMetaData);
                    mCurrentSaveMetaData.FolderName = mCurrentSaveFileName; 
                }

                //enable the appropriate characters
                mCharactersData.OnLoadedFromSave();
            }
            catch (Exception e)
            {
                Debug.LogError("Error while trying to load game" + mCurrentSaveFileName + ": " + e);
                mCurrentSaveFileName = null;
                return false;
            }
            finally
            {
                //because of the goofy return inside catch we need to  close these here
                if (lOutStream != null)
                {
                    // Closes a stream left open when Open succeeded but Deserialize threw.
                    lOutStream.Close();
                    lOutStream = null;
                }
            }
            
            Debug.Log("Loaded game in folder: " + mCurrentSaveFileName);

            return true;
        }

        public string ConvertLevelNameToFileName(string levelName)
        {
            return levelName + kLevelFileSuffix;
        }


        /// <summary>
        /// Called when we want to copy current save to the scratch save directory. Called by checkpoints.
        /// This is a member so the SaveManager doesn't need to persist during scene transitions. Our instance is persisted
        /// </summary>
        public void UpdateScratch(bool storeCurrentLevel = false, bool saveCurrentLevelData = true)
        {
            // Saves only into scratch. Unlike the named saves, storeCurrentLevel defaults to false
            // here, so no screenshot is taken and the active level name is stored as empty. The
            // in-progress check inside the coroutine runs before this assignment, because
            // StartCoroutine runs the body up to its first yield right away, so that check sees
            // the previous handle.
            mSaveCoroutine = StartCoroutine(SaveGameToFileName(kScratchSaveName, storeCurrentLevel, saveCurrentLevelData));
        }

        /// <summary>
        /// Saves the current file with all the current in-memory characters / loaded level data
        /// </summary>
        [ContextMenu("Save Game")]
        public void OverrideCurrentSave()
        {
            // When the state has no folder name yet, a new "save_" name is made from the current
            // time in month_day_year_hourminutesecond form, with the hour unpadded.
            if (mCurrentSaveFileName == null)
            {
                string newName = System.DateTime.Now.ToString("MM_dd_yy_Hmmss");
                mCurrentSaveFileName = "save_" + newName;
            }

            // This uses the coroutine's defaults, so the active level name is stored and a
            // screenshot is attempted.
            mSaveCoroutine = StartCoroutine(SaveGameToFileName(mCurrentSaveFileName));
        }

        /// <summary>
        /// Save the current game to a new file
        /// </summary>
        public void SaveAsNewFile()
        {
            // Always makes a new name. Two calls within the same second produce the same name, and
            // the second save replaces the first folder.
            string newName = System.DateTime.Now.ToString("MM_dd_yy_Hmmss");
            mCurrentSaveFileName = "save_" + newName;

            mSaveCoroutine = StartCoroutine(SaveGameToFileName(mCurrentSaveFileName));
        }

        /// <summary>
        /// The restart copy is taken from the characters file on disk in scratch before the
        /// travelers' level change is requested, so a restart can return to the characters as they
        /// were before that change.
        /// </summary>
        public void OnFirstStartLevel(IEnumerable<Guid> travelers, string newLevel)
        {
            GenerateRestartLevelFiles();
            mCharactersData.RequestLevelChanges(travelers, newLevel);
        }

        /// <summary>
        /// Copies scratch's characters file to the restart file, replacing any earlier copy. It
        /// returns false and logs if the copy fails, for example when scratch has no characters
        /// file yet.
        /// </summary>
        public bool GenerateRestartLevelFiles()
        {
            string scratchSavePath = Utils.Constants.GetFullSaveGameDirectoryPath() + "/" + kScratchSaveName;

            string scratchCharactersFile = scratchSavePath + "/" + kCharacterDataFileName;
            string restartCharacterFile = scratchSavePath + "/" + kRestartCharacterDataFileName;

            try
            {
                if (File.Exists(restartCharacterFile))
                {
                    // File.Copy without overwrite throws when the target exists, so the old
                    // restart file is removed first.
                    File.Delete(restartCharacterFile);
                }
                File.Copy(scratchCharactersFile, restartCharacterFile);
                UnityEngine.Debug.Log("Generating restart level character file " + restartCharacterFile);
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Failed to copy character data from " + scratchCharactersFile + " to " + restartCharacterFile + ". Exception : " + e);
            }

            return false;
        }

        /// <summary>
        /// A false return means the restart must not go ahead. A recorded restart level that
        /// differs from the loaded level blocks it; a null restart level allows restarting any
        /// level.
        /// </summary>
        public bool PreRestartCurrentLevel()
        {
            string restartLevelName = mCurrentSaveMetaData.RestartLevelName;

            //only allow restart from the current level
            if (restartLevelName != null && !restartLevelName.Equals(Services.Persistence.LevelName))
            {
                return false;
            }

            string scratchSavePath = Utils.Constants.GetFullSaveGameDirectoryPath() + "/" + kScratchSaveName;
            string scratchCharacterFile = scratchSavePath + "/" + kCharacterDataFileName;
            string restartCharacterFile = scratchSavePath + "/" + kRestartCharacterDataFileName;

            //restore the characters save file
            if (File.Exists(restartCharacterFile))
            {
                try
                {
                    File.Delete(scratchCharacterFile);
                    // Move consumes the restart file, so a second restart without a new
                    // GenerateRestartLevelFiles call finds no file and leaves the characters file
                    // as it is.
                    File.Move(restartCharacterFile, scratchCharacterFile);

                    UnityEngine.Debug.Log("Restarting by replacing character save file with " + restartCharacterFile);
                    return true;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError("Could not start level because of exception " + e);
                    return false;
                }
            }

            //no file exists it is cool
            return true;
        }

        /// <summary>
        /// Rebuilds in-memory state from scratch after PreRestartCurrentLevel has put the restart
        /// characters file in place. The restarting level is then dropped from the metadata and its
        /// characters are marked uninstantiated.
        /// </summary>
        public bool PostRestartCurrentLevel()
        {
            // The level name is read before ResetCurrentSave and the reload replace the metadata
            // that holds it.
            string name = Instance.CurrentSaveMetaData.RestartLevelName;
            if (string.IsNullOrEmpty(name))
            {
                name = Services.Persistence.LevelName;
            }

            ResetCurrentSave();
            // Loading scratch also recovers the named folder through timestamp matching, since the
            // reset cleared the file name.
            if (!LoadSaveFile(GlobalGameData.kScratchSaveName))
            {
                return false;
            }
            
            mCurrentSaveMetaData.RestartLevelName = null;
            mCurrentSaveMetaData.CurrentlyActiveLevelName = null;
            mCurrentSaveMetaData.RemoveLevelMetaData(name);

            //notify all our characters that they were uninstantiated 
            IEnumerable<CharacterDescriptionComponent> allChars = mCharactersData.GetAllCharacters();
            foreach (CharacterDescriptionComponent cDesc in allChars)
            {
                // Only characters whose last instantiation was in the restarting level are
                // notified; characters left in other levels keep their state.
                if (name.Equals(cDesc.LastInstantiatedInLevelName))
                { 
                    cDesc.OnUninstantiated();
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a standalone snapshot of one character (id, name, sex flag, time in ticks,
        /// portrait bytes and description) and returns the file path, or null if a save is running
        /// or writing fails. FileMode.Create replaces an earlier export with the same file name.
        /// </summary>
        public string ExportCharacter(CharacterDescriptionComponent charDesc, string preferredFileName = null)
        {
            if (SaveInProgress)
            {
                UnityEngine.Debug.LogWarning("Not exporting because a save is in progress");
                return null;
            }

            string baseExportFolderPath = Utils.Constants.GetExportDirectoryPath();
            // An empty or null preferred name falls back to the character's full name, so
            // exporting two characters with the same name without a preferred name writes the same
            // file.
            string fileName = string.IsNullOrEmpty(preferredFileName) ? charDesc.FullName : preferredFileName;
            string finalPath = baseExportFolderPath + "/" + fileName + kCharacterExportFileSuffix;

            FileStream exportStream = null;
            try
            {
                //create our save directory if it doesn't exist
                if (!Directory.Exists(baseExportFolderPath))
                {
                    Directory.CreateDirectory(baseExportFolderPath);
                }
                
                //we need to serialize this character to its own file with its save portrait
                var formatter =  new BinaryFormatter(new PersistenceSurrogateSelector(new StreamingContext(StreamingContextStates.Persistence)),
                  new StreamingContext(StreamingContextStates.Persistence));

                SerializedLibraryCharacter serializedChar = new SerializedLibraryCharacter();
                serializedChar.GuidId = charDesc.GuidId;
                serializedChar.FullName = charDesc.FullName;
                serializedChar.IsFemale = charDesc.IsFemale;
                serializedChar.TimeStamp = System.DateTime.Now.Ticks;
                serializedChar.PortraitThumbnailBytes = charDesc.GetThumbnailBytes(ThumbnailService.ThumbnailType.Portrait);
                serializedChar.SimpleDescription = charDesc.SimpleDescription;

                exportStream = File.Open(finalPath, FileMode.Create, FileAccess.Write);
                formatter.Serialize(exportStream, serializedChar);
                exportStream.Close();
                exportStream = null;

                UnityEngine.Debug.Log("Saved library character to " + finalPath);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Could not save character " + finalPath + " because of error " + e);
                finalPath = null;
            }
            finally
            {
                if (exportStream != null)
                {
                    exportStream.Close();
                    exportStream = null;
                }
            }

            return finalPath;
        }
        
        /// <summary>
        /// Writes characters, optional level data and metadata into scratch, then copies scratch to
        /// saveName unless saveName is scratch. The result reaches SaveCallbacks and mSaveCoroutine
        /// is cleared on both the failure and success paths.
        /// </summary>
        private IEnumerator SaveGameToFileName(string saveName, bool storeCurrentlyActiveLevel = true, bool saveCurrentLevelData = true)
        {
            // A rejected call ends here without invoking SaveCallbacks and without touching
            // mSaveCoroutine.
            if (SaveInProgress)
            {
                UnityEngine.Debug.LogWarning("Not saving because a save is already in progress");
                yield break;
            }

            //ensure screenshot is not written to disk from previous saves
            yield return null;

            string savesFolderPath = Utils.Constants.GetFullSaveGameDirectoryPath();
            string scratchSavePath = savesFolderPath + "/" + kScratchSaveName;
            string finalSaveGamePath = savesFolderPath + "/" + saveName;

            FileStream lOutStream = null;
            BinaryFormatter lFormatter = null;
            
            //create our save directory if it doesn't exist
            try
            {
                //for now, just blow away the scratch directory
                if (Directory.Exists(scratchSavePath) && mCurrentSaveMetaData.TimeStamp == 0)
                {
                    UnityEngine.Debug.Log("Deleting exist scratch save because we've never saved our game yet so we need a blank slate");
                    Directory.Delete(scratchSavePath, recursive: true);
                }

                // CreateDirectory does nothing when the folder already exists, so these calls are
                // harmless on later saves.
                Directory.CreateDirectory(savesFolderPath);
                Directory.CreateDirectory(scratchSavePath);
            }
            catch (Exception e)
            {
                Debug.LogError("Could not create directories for save data " + savesFolderPath + " because of error " + e);

                //fire our callback right away
                if(SaveCallbacks != null)
                {
                    // Directory failures report false straight away and free the save slot,
                    // because nothing below can run without the folders.
                    SaveCallbacks.Invoke(false);
                }

                mSaveCoroutine = null;
                yield break;
            }


            bool saveSuccess = true;

            //try saving a screenshot
            string screenshotFile = scratchSavePath + "/" + kSaveScreenShotName;
            bool shouldWaitForScreenShot = false;
            try
            {
                // File.Delete does not throw when the file is absent, and removing it is what lets
                // the wait below tell a new capture from an old one.
                File.Delete(screenshotFile);
                // A screenshot is requested only when the active level is being stored, so
                // UpdateScratch with its defaults saves without one.
                if (Services.ThumbnailService != null && storeCurrentlyActiveLevel)
                {
                    if (Services.ThumbnailService.SaveScreenshot(screenshotFile))
                    {
                        shouldWaitForScreenShot = true;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not save screenshot for save because of error " + e);
                shouldWaitForScreenShot = false;
            }

            //we need to wait a bit for the render thread to save the screenshot, it saves it the frame after we request it
            do
            {
                // The loop always yields at least one frame, then keeps yielding while a requested
                // screenshot has not appeared on disk.
                yield return null;
            } while (shouldWaitForScreenShot && !File.Exists(screenshotFile));

            lOutStream = null;
            try
            {
                //save the file system contents in the scratch file
                lFormatter = new BinaryFormatter(new PersistenceSurrogateSelector(new StreamingContext(StreamingContextStates.Persistence)),
                   new StreamingContext(StreamingContextStates.Persistence));

                //update our appearance / inventory and other tracking stuff
                if (Services.Persistence != null)
                {
                    // Pulls live in-game state into the characters data so the file written next
                    // is current.
                    Services.Persistence.UpdateCharactersSaveData();
                }

                //write the characters file out first
                string charFilePath = scratchSavePath + "/" + kCharacterDataFileName;
                // OnBeforeSave and OnAfterSave bracket the write. If serialization throws,
                // OnAfterSave is skipped and the exception goes to the catch below.
                mCharactersData.OnBeforeSave();
                lOutStream = File.Open(charFilePath, FileMode.Create, FileAccess.Write);
                lFormatter.Serialize(lOutStream, mCharactersData);
                lOutStream.Close();
                lOutStream = null;
                mCharactersData.OnAfterSave();

                UnityEngine.Debug.Log("Saved characters data to " + charFilePath);
                
                //save the level data
                if (Services.Persistence != null && saveCurrentLevelData)
                {
                    LevelSaveData levelSaveData = Services.Persistence.GetLevelSaveData();

                    if (levelSaveData != null)
                    {
                        string levelName = Services.Persistence.LevelName;
                        string levelFileName = ConvertLevelNameToFileName(levelName);
                        // addIfNoneExists creates the entry for a first save of this level. The
                        // TotalPlayTime written into it must be above zero for GetLevelSaveData to
                        // read this level file back later.
                        LevelMetaData levelMetaData = mCurrentSaveMetaData.GetLevelMetaData(levelName, addIfNoneExists: true);

                        levelMetaData.CompletionTime = Services.Objectives.CompletionTimeInGameHours;
                        levelMetaData.TotalPlayTime = Services.DateTime.GetFormattedDate().GetTotalHours();
                        levelMetaData.TownName = Services.Town.PlayerAssignedName;
                        // With storeCurrentlyActiveLevel false, as UpdateScratch passes by
                        // default, the level file is still written but the active level is
                        // recorded as empty.
                        mCurrentSaveMetaData.CurrentlyActiveLevelName = storeCurrentlyActiveLevel ? levelName : string.Empty;
                        

                        lOutStream = File.Open(scratchSavePath + "/" + levelFileName, FileMode.Create, FileAccess.Write);
                        lFormatter.Serialize(lOutStream, levelSaveData);
                        lOutStream.Close();
                        lOutStream = null;

                        UnityEngine.Debug.Log("Saved level " + levelFileName);
                    }

                }
                else
                {
                    //if we aren't saving the level clear out the store level
                    mCurrentSaveMetaData.CurrentlyActiveLevelName = string.Empty;
                }

                //save out the meta data
                string metaPath = scratchSavePath + "/" + kMetaDataFileName;
                // This tick value is copied along with the folder, so scratch and the named copy
                // share it. GetMatchingSaveFile uses it to pair them, and GetAllSaveFiles uses it
                // to reuse a cached screenshot.
                mCurrentSaveMetaData.TimeStamp= System.DateTime.Now.Ticks;
                mCurrentSaveMetaData.BuildVersion = Utils.BuildInfo.Version;
                lOutStream = File.Open(metaPath, FileMode.Create, FileAccess.Write);
                lFormatter.Serialize(lOutStream, mCurrentSaveMetaData);
                lOutStream.Close();
                lOutStream = null;
                UnityEngine.Debug.Log("Saved game meta data to " + metaPath);

                //copy the scratch to our final path 
                if (!scratchSavePath.Equals(finalSaveGamePath))
                {
                    if (Directory.Exists(finalSaveGamePath))
                    {
                        Directory.Delete(finalSaveGamePath, recursive: true);
                    }

                    FileSystemUtils.CopyDirectory(scratchSavePath, finalSaveGamePath);

                    UnityEngine.Debug.Log("Copied Save from scratch to " + finalSaveGamePath);
                }
            }
            catch (Exception e)
            {
                // Files already written into scratch before the failure stay there; only the
                // callback result and the log record the failure.
                saveSuccess = false;
                UnityEngine.Debug.LogError("Failed to save because of exception " + e);
            }
            finally
            {
                if (lOutStream != null)
                {
                    lOutStream.Close();
                    lOutStream = null;
                }

                // Callbacks run before mSaveCoroutine is cleared, so a callback that checks
                // SaveInProgress still sees a save running.
                if (SaveCallbacks != null)
                {
                    SaveCallbacks.Invoke(saveSuccess);
                }

                mSaveCoroutine = null;
            }
        }

        /// <summary>
        /// Back up scratch save. This is called after the very first level has been loaded
        /// from the title
        /// </summary>
        public void BackUpScratchSave()
        {
            string newName = System.DateTime.Now.ToString("MM_dd_yy_Hmmss");
            string backupName = "backup_" + newName;
            

            string savesFolderPath = Utils.Constants.GetFullSaveGameDirectoryPath();
            string scratchSavePath = savesFolderPath + "/" + kScratchSaveName;
            string targetPath = savesFolderPath  + "/" + backupName;

            try
            {
                if (Directory.Exists(targetPath))
                {
                    Directory.Delete(targetPath, recursive: true);
                }

                FileSystemUtils.CopyDirectory(scratchSavePath, targetPath);

                UnityEngine.Debug.Log("Creating backup for scratch save to " + targetPath);
            }
            catch (Exception e)
            {
                Debug.Log("Error while trying to backup scratch save: " + e);
            }
        }

        /// <summary>
        /// Get the serialized level save data from the current loaded save file
        /// </summary>
        /// <param name="levelName"></param>
        /// <returns></returns>
        public LevelSaveData GetLevelSaveData(string levelName)
        {
            LevelSaveData retval = null;

            LevelMetaData metaData = mCurrentSaveMetaData.GetLevelMetaData(levelName);

            if (metaData != null && metaData.TotalPlayTime > 0)
            {
                FileStream lOutStream = null;
                try
                {
                    string levelFileName = ConvertLevelNameToFileName(levelName);
                    string levelPath = Utils.Constants.GetFullSaveGameDirectoryPath() + "/" + kScratchSaveName + "/" + levelFileName;

                    BinaryFormatter lFormatter = new BinaryFormatter(new PersistenceSurrogateSelector(new StreamingContext(StreamingContextStates.Persistence)),
                    new StreamingContext(StreamingContextStates.Persistence));
                    lFormatter.Binder = new PersistenceSerializationBinder();
                    lOutStream = File.Open(levelPath, FileMode.Open);
                    retval = (LevelSaveData)lFormatter.Deserialize(lOutStream);
                    lOutStream.Close();
                    lOutStream = null;
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("Could not read level file " + levelName + " due to exception " + e);
                    retval = null;
                }
                finally
                {
                    //because of the goofy return inside catch we need to  close these here
                    if (lOutStream != null)
                    {
                        lOutStream.Close();
                        lOutStream = null;
                    }
                }

            }

            return retval;
        }

        public string GetMatchingSaveFile(SaveFileMetaData toMatch)
        {
            // Forces a rescan, so the result reflects folders on disk at the time of the call and
            // not the cached list.
            IEnumerable<SaveFileMetaData> allSaveFiles = GetAllSaveFiles(forceUpdate: true);

            //search through till we find a save file that matches
            foreach (SaveFileMetaData data in allSaveFiles)
            {
                // Backup folders copied from scratch carry the same timestamp and active level, so
                // a backup can match here as well as the named save. The first match found is
                // returned.
                if (!data.FolderName.Equals(kScratchSaveName) && data.TimeStamp == toMatch.TimeStamp &&
                    data.CurrentlyActiveLevelName == toMatch.CurrentlyActiveLevelName)
                {
                    return data.FolderName;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if more than one valid save folder was found
        /// </summary>
        public bool HasAnySaveFiles()
        {
            GetAllSaveFiles(forceUpdate: false); //this will update our metadata member variable

            return mAllSaves.Count > 1;
        }
        /// <summary>
        /// Reads the meta data of every save folder and returns the valid ones
        /// </summary>
        public IEnumerable<SaveFileMetaData> GetAllSaveFiles(bool forceUpdate)
        {
           
            //debug force an update 
            if (mAllSaves == null || forceUpdate)
            {
                if (mAllSaves == null)
                {
                    mAllSaves = new Dictionary<string, SaveFileMetaData>();
                }

                string[] saveFolders = null;
                try
                {
                    // If the saves directory cannot be listed, for example before the first save
                    // creates it, the exception is swallowed and whatever the cache already holds
                    // is returned.
                    saveFolders = Directory.GetDirectories(Utils.Constants.GetFullSaveGameDirectoryPath());
                }
                catch
                {
                    saveFolders = null;
                }


                if (saveFolders != null)
                {
                    foreach (string saveFolder in saveFolders)
                    {
                        string metaDataPath = saveFolder + "/" + kMetaDataFileName;

                        if (File.Exists(metaDataPath))
                        {
                            FileStream lOutStream =  null;
                            try
                            {
                                string folderName = Path.GetFileName(saveFolder);

                                //see if we have an entry for this save already
                                SaveFileMetaData existingData = null;
                                // The previous entry, if any, is kept only so its screenshot can
                                // be reused below.
                                mAllSaves.TryGetValue(folderName, out existingData);
                                
                                BinaryFormatter lFormatter = new BinaryFormatter(new PersistenceSurrogateSelector(new StreamingContext(StreamingContextStates.Persistence)),
                                    new StreamingContext(StreamingContextStates.Persistence));
                                lFormatter.Binder = new PersistenceSerializationBinder();

                                //open the location the file is saved to
                                lOutStream = File.Open(metaDataPath, FileMode.Open);

                                //put the file data into our 'live fields'
                                var readData = (SaveFileMetaData)lFormatter.Deserialize(lOutStream);
                                lOutStream.Close();
                                lOutStream = null;

                                // Only a SaveVersion of exactly 7 passes; folders with any other
                                // version are deleted further down.
                                bool isValid = readData.SaveVersion >= 7 && readData.SaveVersion <= 7;

                                //track if this save is valid
                                if (isValid)
                                {
                                    readData.FolderName = folderName;

                                    //reuse our thumbnail if we have one
                                    if (existingData != null && existingData.TimeStamp == readData.TimeStamp)
                                    {
                                        readData.CopyScreenShot(existingData);

                                    }
                                    
                                    //check for new game plus availability
                                    if (!IsNewGamePlusAvailable)
                                    {
                                        foreach (LevelMetaData levelMetaData in readData.LevelMetaData)
                                        {
                                            if (levelMetaData.IsCompleted)
                                            {
                                                IsNewGamePlusAvailable = true;
                                                break;
                                            }
                                        }
                                    }

                                    //add to our all saves
                                    mAllSaves[folderName] = readData;
                                }

                                //delete if this save is out of date
                                if (!isValid)
                                {
                                    UnityEngine.Debug.Log("Deleting save file " + saveFolder + " because it is out of date");
                                    // This deletes the folder from disk, and it applies to scratch
                                    // and backup folders as well as named saves.
                                    DeleteSaveFile(folderName);
                                }
                            }
                            catch (Exception e)
                            {
                                // Unreadable metadata is logged and the folder is left on disk,
                                // but it is not added to the cache.
                                Debug.Log("Error while trying to read meta data file in save folder " + saveFolder + ". " + e);
                            }
                            finally
                            {
                                if (lOutStream != null)
                                {
                                    lOutStream.Close();
                                    lOutStream = null;
                                }
                            }
                        }
                    }
                }
            }

            // Values is a live view of the dictionary, so later rescans and deletions show up in a
            // result the caller is still holding.
            return mAllSaves.Values;
        }

        #endregion
    }


}
