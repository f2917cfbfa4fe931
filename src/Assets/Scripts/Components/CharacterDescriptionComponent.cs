/*
 * Keeps a character's persisted identity (description, faction, GUID, stats source and last saved
 * instance) apart from the object that represents it in a level. OnCreate must run first: it
 * fetches or allocates a premade description from the character manager and seeds the statistic,
 * profession and trait components from it. InstantiateCharacter then links a live
 * CharacterInstanceComponent back to this description, either on this same object or on one built
 * from InstanceCatalog. SaveCharacterToLevel stores that instance in mInstanceSaveData, and
 * RestoreCharacterInLevel rebuilds it from the saved prefab path. Thumbnails are created lazily in
 * an array indexed by ThumbnailType and filled by the thumbnail service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using static Assets.Scripts.Service.ThumbnailService;
using UnityEngine;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Catalog;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof (StatisticComponent))]
    [RequireComponent(typeof (ProfessionComponent))]
    public class CharacterDescriptionComponent : MonoBehaviour, IPersistable
    {
        public Sprite DefaultThumbnail;

        public bool SaveDescriptionInGlobalData;

        public bool ScaleStatsBasedOnDifficulty;

        [PersistedField]
        private SimpleCharacterDescription mSimpleDescription;
        public SimpleCharacterDescription SimpleDescription
        {
            get { return mSimpleDescription; }
        }

        public string FullName
        {
            get { return mSimpleDescription.FullName; }
        }

        public bool IsFemale
        {
            get { return mSimpleDescription.IsFemale; }
        }

        public Guid GuidId
        {
            get { return mGuidId; }
        }

        public int PremadeId
        {
            get { return mSimpleDescription.PremadeId; }
        }

        public CatalogInfo InstanceCatalog;

        [Tooltip("The initial faction of the character")]
        [SerializeField]
        private FactionManager.FactionType m_Faction;
        [PersistedField]
        private FactionManager.FactionType m_PersistedFaction;
        /// <summary>
        /// Resolved lazily: while the persisted value is still UNKNOWN, the inspector faction is
        /// copied in and from then on is persisted. OnCreate and ChangeFaction write
        /// m_PersistedFaction directly, which bypasses the inspector value.
        /// </summary>
        public FactionManager.FactionType Faction
        {
            get
            {
                if (m_PersistedFaction == FactionManager.FactionType.UNKNOWN)
                {
                    m_PersistedFaction = m_Faction;
                }
                return m_PersistedFaction;
            }
        }

        public CharacterInstanceComponent Instantiated { get; private set; }

        [PersistedField]
        private string mLastInstantiatedInLevelName;
        public string LastInstantiatedInLevelName
        {
            get { return mLastInstantiatedInLevelName; }
        }

        private ThumbnailService.SavedThumbnail[] mThumbnails;

        [PersistedField]
        private Guid mGuidId;

        [PersistedField]
        private bool mCreated;

        [PersistedField]
        private SerializedGameObject mInstanceSaveData;

        /// <summary>
        /// Not persisted, so after a load it starts false again and the next UpdateFromLoadedData
        /// call re-reads the manager's data once.
        /// </summary>
        private bool mUpdatedSimpleDescription;

        /// <summary>
        /// Re-reads the manager's current description for this faction and premade id. Without
        /// force it runs at most once per load, and it overwrites only characters flagged neither
        /// MODIFIED nor MAIN_CHARACTER, so edited and main characters keep their saved data. It
        /// returns true whenever data was found, even if nothing was overwritten.
        /// </summary>
        public bool UpdateFromLoadedData(bool force)
        {
            if (Services.CharacterManager != null && (!mUpdatedSimpleDescription || force))
            {
                var data = Services.CharacterManager.GetSimpleCharacterDescription(mSimpleDescription.DefaultFaction, mSimpleDescription.PremadeId);
                if (data != null)
                {
                    mUpdatedSimpleDescription = true;
                    if (force || (!mSimpleDescription.HasFlag(SimpleCharacterDescription.CharacterFlags.MODIFIED) && !mSimpleDescription.HasFlag(SimpleCharacterDescription.CharacterFlags.MAIN_CHARACTER)))
                    {
                        mSimpleDescription.OverrideFromCustomizer(data);
                        UpdateStatCompFromSimpleDescription();
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When InstanceCatalog is null the description lives on the character object itself, so
        /// the instance component is fetched from this object and relinked after a load.
        /// </summary>
        private void OnRestore()
        {
            if (mSimpleDescription == null)
            {
                Debug.LogError("Simple description is null for " + name + ". This is not a recoverable scenario. Permanently deleting character");
                Utils.DestroyObjectSafe(gameObject);
                return;
            }

            if (Services.Persistence != null && InstanceCatalog == null)
            {
                Instantiated = GetComponent<CharacterInstanceComponent>();
                Instantiated.SetCharacterDescription(this);
                mLastInstantiatedInLevelName = Services.Persistence.LevelName;
            }
        }

        private static ThumbnailType[] kCachedThumbnailTypes = { ThumbnailType.Portrait, ThumbnailType.FullBody };

        const string kThumbnailCacheFolderName = "thumbnails";

        const string kThumbnailRenderTextureLocation = "Assets/UI/Widgets/SelectedInfoPanel/Thumbnails/";

        private void Start()
        {
            if (!mCreated)
            {
                Debug.LogError("Character description is not initialized when Start is called!");
            }

            // Renames only when this description is not on its own instance object. For example,
            // premade id 12 gives the name "<FullName>(12)".
            if (Instantiated == null || Instantiated.gameObject != gameObject)
            {
                gameObject.name = mSimpleDescription.FullName + "(" + mSimpleDescription.PremadeId + ")";
            }
        }

        /// <summary>
        /// A premadeId of 0 skips the direct lookup and asks the manager for an unused description
        /// of the faction. overrideFaction is stored before Faction is read, so it wins over the
        /// inspector value. Statistics are initialized before the description's stats are written
        /// into them, and profession and traits are initialized afterwards.
        /// </summary>
        public void OnCreate(int premadeId, ProfessionAssetDefinition initialProf, SimpleCharacterDescription.CharacterFlags requiredFlags, FactionManager.FactionType overrideFaction = FactionManager.FactionType.UNKNOWN)
        {
            mCreated = true;
            mGuidId = Guid.NewGuid();
            if (overrideFaction != FactionManager.FactionType.UNKNOWN)
            {
                m_PersistedFaction = overrideFaction;
            }

            var faction = Faction;
            if (faction == FactionManager.FactionType.UNKNOWN)
            {
                Debug.LogError("Character description exists with unknown faction!");
            }

            if (premadeId != 0)
            {
                mSimpleDescription = Services.CharacterManager.GetSimpleCharacterDescription(faction, premadeId);
                if (mSimpleDescription == null)
                {
                    // The id is printed in hexadecimal. This is only a log, and the code falls
                    // through to picking an unused description.
                    Debug.Log("Could not find character description for " + faction + " && id: " + premadeId.ToString("X") + " even though the character was created with that premade in mind");
                }
            }

            var profComp = GetComponent<ProfessionComponent>();

            if (mSimpleDescription == null)
            {
                // The set passed to the manager holds the initial profession only when one is
                // given and it is not an apprentice profession; otherwise null is passed.
                HashSet<ProfessionType> tmp = null;
				if(initialProf != null && !initialProf.IsApprenticeProfession)
                {
                    tmp = new HashSet<ProfessionType>();
                    tmp.Add(initialProf.ProfType);
                }

                premadeId = Services.CharacterManager.GetUnusedSimpleCharacterDescription(faction, SimpleCharacterDescription.Rarity.Unknown, tmp, requiredFlags);
                mSimpleDescription = Services.CharacterManager.GetSimpleCharacterDescription(faction, premadeId);
            }

            if (mSimpleDescription == null)
            {
                Debug.LogError("Could not generate character def for faction " + faction.ToString(), gameObject);
                return;
            }
            premadeId = mSimpleDescription.PremadeId;

            var statComp = GetComponent<StatisticComponent>();
            statComp.Initialize();

            UpdateStatCompFromSimpleDescription();
            
            // An explicit initialProf wins over the description's InitialProfession, which is used
            // only when it differs from the enum default.
            if (initialProf == null)
            {
                if (mSimpleDescription.InitialProfession != default(ProfessionType))
                {
                    initialProf = ProfessionAssetDefinition.GetMainProfessionDef(mSimpleDescription.InitialProfession);
                }
            }
            if (initialProf != null)
            {
                profComp.InitialProfDef = initialProf;
            }
            profComp.Initialize();

            var traitComp = GetComponent<TraitComponent>();
            if (traitComp != null)
            {
                // Traits already set on the component in the inspector take precedence over the
                // description's traits.
                if (traitComp.InitialTraits == null || traitComp.InitialTraits.Length == 0)
                {
                    traitComp.InitialTraits = mSimpleDescription.Traits;
                }
                traitComp.Initialize();
            }
        }

        /// <summary>
        /// Stat i of the description maps to the faction's i-th predefined stat type. Stats the
        /// description does not cover are left untouched, and existing stats only have their base
        /// value replaced. With scaling on, a value of 10 with multiplier 1.5 and addend 2 becomes
        /// floor(17) = 17, and with 0.75 and -1 it becomes floor(6.5) = 6.
        /// </summary>
        public void UpdateStatCompFromSimpleDescription()
        {
            var statComp = GetComponent<StatisticComponent>();

            var difficulty = GlobalGameData.Tuning.Difficulty;
            for (int i = 0; i < mSimpleDescription.Stats.Length; i++)
            {
                StatType stat = Services.CharacterManager.GetPredefinedStatAtIndex(Faction, i);
                int statValue = mSimpleDescription.Stats[i];
                if (ScaleStatsBasedOnDifficulty)
                {
                    var statChangeTuning = difficulty.GetStatChangeTuning(stat);
                    if (statChangeTuning != null)
                    {
                        statValue = Mathf.FloorToInt((statValue * statChangeTuning.MultipliedValue) + statChangeTuning.AddedValue);
                    } 
                }
            
                if (!statComp.HasStat(stat))
                {
                    statComp.AddStat(stat, statValue);
                }
                else
                {
                    statComp.GetStatData(stat).SetBaseValue(statValue);
                }
            }
        }

        /// <summary>
        /// Clears the component and re-adds the description's traits, so the result matches the
        /// description exactly rather than being merged with it.
        /// </summary>
        public void UpdateTraitCompFromSimpleDescription()
        {
            var traitComp = GetComponent<TraitComponent>();

            traitComp.RemoveAllTraits();

            foreach (var trait in mSimpleDescription.Traits)
            {
                traitComp.AddTrait(trait);
            }
        }

        /// <summary>
        /// Calling this again returns the existing instance. When InstanceCatalog is null this
        /// object becomes the instance and position and rotation are not applied. Otherwise a new
        /// object is created at the given pose.
        /// </summary>
        public GameObject InstantiateCharacter(Vector3 position, Quaternion rotation)
        {
            if (Instantiated != null)
            {
                return Instantiated.gameObject;
            }
            var newCharacter = InstanceCatalog == null ? gameObject : InstanceCatalog.CreateNewObject(null, position, rotation);
            newCharacter.GetOrAddComponent<ObjectIdComponent>().OnCreateFromCatalog();

            Instantiated = newCharacter.GetComponent<CharacterInstanceComponent>();
            Instantiated.SetCharacterDescription(this);

            mLastInstantiatedInLevelName = Services.Persistence.LevelName;

            // The faction component is added here if missing, which ChangeFaction relies on when
            // it updates a live instance.
            newCharacter.GetOrAddComponent<FactionComponent>().SetFaction(Faction);

            // Runs last, after the description link, the level name and the faction have all been
            // set on the new object.
            Instantiated.OnFirstTimeInstancedInLevel();

            return newCharacter;
        }

        /// <summary>
        /// Also pushes the new faction to the live instance, if there is one.
        /// </summary>
        public void ChangeFaction(FactionManager.FactionType newFaction)
        {
            m_PersistedFaction = newFaction;
            if (Instantiated != null)
            {
                Instantiated.GetComponent<FactionComponent>().SetFaction(Faction);
            }
        }

        /// <summary>
        /// Clearing the save data makes a later RestoreCharacterInLevel fail, so the character has
        /// to be instantiated again.
        /// </summary>
        public void OnUninstantiated()
        {
            Instantiated = null;
            mLastInstantiatedInLevelName = null;
            mInstanceSaveData = null;
        }

        /// <summary>
        /// Returns false when there is no live instance. It also returns false for characters
        /// flagged UNINSTANTIATED, which additionally forget their level so they are not tied to
        /// it.
        /// </summary>
        public bool SaveCharacterToLevel()
        {
            if (Instantiated == null)
            {
                return false;
            }

            if (SimpleDescription.HasFlag(SimpleCharacterDescription.CharacterFlags.UNINSTANTIATED))
            {
                mLastInstantiatedInLevelName = null;
                return false;
            }

            var obj = Instantiated.gameObject;
            var id = Utils.GetObjectId(Instantiated.gameObject);
            mInstanceSaveData = PersistenceService.SaveGameObject(id, obj);

            mLastInstantiatedInLevelName = Services.Persistence.LevelName;

            return true;
        }

        public bool RestoreCharacterInLevel()
        {
            if (mInstanceSaveData == null)
            {
                Debug.LogWarning("could not restore character " + FullName + " because its InstanceSaveData was null. maybe we should instantiate instead?");
                // The level name is cleared to an empty string here, unlike the null used
                // elsewhere.
                mLastInstantiatedInLevelName = string.Empty;
                return false;
            }
            return RestoreInstanceData(mInstanceSaveData);
        }

        /// <summary>
        /// The saved prefab path must resolve to a catalog entry. A fresh object is built from it,
        /// restored from the saved data and linked back to this description.
        /// </summary>
        private bool RestoreInstanceData(SerializedGameObject save)
        {
            if (save == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(save.PrefabPath))
            {
                Debug.LogWarning("could not load character " + save.DebugName + " because its prefab path was null");
                return false;
            }

            var catalog = CatalogService.GetCatalogFromPath(save.PrefabPath);
            if (catalog == null)
            {
                Debug.LogWarning("could not load character " + save.DebugName + " because its prefab path is not in the DB : " + save.PrefabPath);
                return false;
            }

            var prefab = catalog.CreateNewObject(false);
            prefab.transform.position = Vector3.zero;
            prefab.name = FullName;

            PersistenceService.RestoreGameObject(prefab, save, true, null, true);

            Instantiated = prefab.GetComponent<CharacterInstanceComponent>();
            Instantiated.SetCharacterDescription(this);
            // OnRestore is sent only after the link is set, so receivers on the restored object
            // can already reach this description.
            prefab.SendMessage("OnRestore", SendMessageOptions.DontRequireReceiver);

            return true;
        }

        /// <summary>
        /// Logs an error whenever the component is validated while active and enabled, which flags
        /// descriptions placed directly in a level.
        /// </summary>
        void OnValidate()
        {
            if (isActiveAndEnabled)
            {
                Debug.LogError("Do not save characters in the level directly! Spawn them using a character spawner. Offending Object: " + name, gameObject);
            }
        }

        public bool IsMainCharacter()
        {
            return mSimpleDescription.HasFlag(SimpleCharacterDescription.CharacterFlags.MAIN_CHARACTER);
        }

        #region Thumbnails

        public bool AreThumbnailsGenerated()
        {
            return mThumbnails != null;
        }

        /// <summary>
        /// The first call creates empty slots and asks the thumbnail service to render them, then
        /// returns the sprite in the requested slot.
        /// </summary>
        public Sprite GetThumbnail(ThumbnailType thumbType = ThumbnailType.Portrait)
        {
            if (mThumbnails == null)
            {
                InitiateEmptyThumbnails();
                Services.ThumbnailService.RefreshThumbnail(this);
            }

            return mThumbnails[(int)thumbType].ThumbnailSprite;
        }

        /// <summary>
        /// Sizes the array to the number of ThumbnailType values and stores each one at its integer
        /// value. Every indexed lookup in this region therefore assumes the enum values run from 0
        /// to count-1.
        /// </summary>
        private void InitiateEmptyThumbnails()
        {
            var thumbnailTypes = System.Enum.GetValues(typeof(ThumbnailType));
            mThumbnails = new ThumbnailService.SavedThumbnail[thumbnailTypes.Length];
            foreach (ThumbnailType thumbnailType in thumbnailTypes)
            {
                mThumbnails[(int)thumbnailType] = new ThumbnailService.SavedThumbnail(thumbnailType);
            }
        }

        /// <summary>
        /// Creates the slots if needed but does not ask for a render, since the bytes supply the
        /// image.
        /// </summary>
        public void LoadThumbnail(ThumbnailType thumbType, byte[] bytes)
        {
            if (mThumbnails == null)
            {
                InitiateEmptyThumbnails();
            }
            mThumbnails[(int)thumbType].ThumbnailTexture.LoadImage(bytes);
        }

        /// <summary>
        /// Requires the thumbnails to exist already. Unlike GetThumbnail it does not create them.
        /// </summary>
        public Texture2D GetThumbTexture(ThumbnailType thumbType)
        {
            return mThumbnails[(int)thumbType].ThumbnailTexture;
        }

        /// <summary>
        /// Does nothing until thumbnails exist. Otherwise it raises the invalidation event with
        /// this object's instance id, then re-renders.
        /// </summary>
        public void RefreshThumbnailsIfGenerated()
        {
            if (AreThumbnailsGenerated())
            {
                Services.EventsManager.TriggerEvent(GlobalEventType.kThumbnailsInvalidated, null, gameObject.GetInstanceID());
                Services.ThumbnailService.RefreshThumbnail(this);
            }
        }

        /// <summary>
        /// Writes only the portrait and full-body images, as
        /// persistentDataPath/thumbnails/&lt;guid&gt;_&lt;type&gt;.png. It does nothing if the
        /// thumbnails have not been created.
        /// </summary>
        [ContextMenu("Cache Thumbnails")]
        public void CacheThumbnailManually()
        {
            if (mThumbnails != null)
            {
                var directoryPath = Application.persistentDataPath + "/" + kThumbnailCacheFolderName;
                Directory.CreateDirectory(directoryPath);

                foreach (var type in kCachedThumbnailTypes)
                {
                    var thumb = mThumbnails[(int)type];
                    var path = directoryPath + "/" + mGuidId + "_" + thumb.ThumbType + ".png";
                    var bytes = thumb.ThumbnailTexture.EncodeToPNG();
                    File.WriteAllBytes(path, bytes);
                }
            }
        }

        /// <summary>
        /// Returns null rather than creating the thumbnails when they do not exist yet.
        /// </summary>
        public byte[] GetThumbnailBytes(ThumbnailType thumbType)
        {
            if (mThumbnails != null)
            {
                return mThumbnails[(int)thumbType].ThumbnailTexture.EncodeToPNG();
            }
            return null;
        }

        /// <summary>
        /// May return null before any thumbnail has been requested or loaded.
        /// </summary>
        public ThumbnailService.SavedThumbnail[] GetAllThumbnails()
        {
            return mThumbnails;
        }

        #endregion
    }
}
