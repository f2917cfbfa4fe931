/*
 * Keeps the character roster across saves. At runtime it holds live CharacterDescriptionComponent
 * objects keyed by Guid, and it turns them into SerializedCharacter records only around a save.
 * The persistence cycle expects this order: OnBeforeSave builds mGuidToCharacterSaveMap and the
 * decoration list, OnAfterSave drops them, and OnLoadedFromSave rebuilds live objects from the map
 * and then drops it. It also tracks premade ids mapped to Guids, pending level-change requests,
 * professions seen on loaded or added characters, and unlocked asset names.
 * CharacterDescriptionRef keeps only a Guid and resolves it through the character manager each
 * time Get is called.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service.Events;

namespace Assets.Scripts.Service.Persistence
{
    //lightweight reference to a character by Guid
    [Serializable]
    public class CharacterDescriptionRef
    {
        /// <summary>
        /// Chains to the Guid constructor, so only the description's GuidId is kept and the
        /// component itself is not referenced.
        /// </summary>
        public CharacterDescriptionRef(CharacterDescriptionComponent description) :
            this(description.GuidId)
        {
        }

        private Guid mCharacterGuid = Guid.Empty;

        public CharacterDescriptionRef(Guid characterGuid)
        {
            mCharacterGuid = characterGuid;
        }

        /// <summary>
        /// Looks the character up on every call, so the result reflects whatever the character
        /// manager holds at that moment; nothing is cached here.
        /// </summary>
        public GameObject Get()
        {
            return Services.CharacterManager.GetCharacter(mCharacterGuid);
        }
    }

    [PersistedClass]
    public class CharactersSaveData
    {
        /// <summary>
        /// Filled only between OnBeforeSave and OnAfterSave, or after deserialization until
        /// OnLoadedFromSave finishes; it is null the rest of the time, so runtime lookups must go
        /// through mGuidToCharacterDescription.
        /// </summary>
        private Dictionary<Guid, SerializedCharacter> mGuidToCharacterSaveMap;

        /// <summary>
        /// Live descriptions. Their data reaches the save file through mGuidToCharacterSaveMap, and
        /// this map is refilled during load and by AddCharacterDescription.
        /// </summary>
        [NotPersisted]
        private Dictionary<Guid, CharacterDescriptionComponent> mGuidToCharacterDescription =
            new Dictionary<Guid, CharacterDescriptionComponent>();

        /// <summary>
        /// Recomputed rather than saved: it is seeded with Villager and then grows with the
        /// CurrentProfessionType of each character restored on load or added later.
        /// </summary>
        [NotPersisted]
        private HashSet<ProfessionType> mDiscoveredProfessions = new HashSet<ProfessionType>();

        /// <summary>
        /// Persisted link from premade id to Guid. AddCharacterDescription consults it so that one
        /// premade id is never relinked to a different Guid.
        /// </summary>
        private Dictionary<int, Guid> mPremadeIdToGuid = new Dictionary<int, Guid>();

        private Dictionary<Guid, string> mCharacterLevelChangeRequests = new Dictionary<Guid, string>();

        /// <summary>
        /// Persisted snapshot of mUnlockedDecorationsSet. It exists only around save and load;
        /// between those, the set is the source of truth.
        /// </summary>
        private List<string> mUnlockedDecorations = new List<string>();

        [NotPersisted]
        HashSet<string> mUnlockedDecorationsSet = new HashSet<string>();

        public CharactersSaveData()
        {
            mDiscoveredProfessions.Add(ProfessionType.Villager);
        }

        /// <summary>
        /// Resets the non-persisted collections first so the rebuild starts empty and Villager is
        /// discovered again before any character is restored.
        /// </summary>
        public void OnLoadedFromSave()
        {
            mGuidToCharacterDescription = new Dictionary<Guid, CharacterDescriptionComponent>();
            mDiscoveredProfessions = new HashSet<ProfessionType>();
            mDiscoveredProfessions.Add(ProfessionType.Villager);
            mUnlockedDecorationsSet = new HashSet<string>();
            // The saved map can be null; in that case no characters are created and only the
            // decoration set is rebuilt.
            if (mGuidToCharacterSaveMap != null)
            {
                foreach (SerializedCharacter serializedChar in mGuidToCharacterSaveMap.Values)
                {
                    var descriptionSaveData = serializedChar.DescriptionSaveData;

                    // A character without a prefab path is skipped with a warning. Because the map
                    // is cleared after this loop, that character is dropped from the roster.
                    if (string.IsNullOrEmpty(descriptionSaveData.PrefabPath))
                    {
                        Debug.LogWarning($"could not load {descriptionSaveData.DebugName} because its prefab path was null");
                        continue;
                    }

                    // The prefab path must resolve to a catalog entry, or the character is skipped
                    // the same way.
                    CatalogInfo catalogInfo = CatalogService.GetCatalogFromPath(descriptionSaveData.PrefabPath);

                    if (catalogInfo == null)
                    {
                        Debug.LogWarning(
                            $"could not load {descriptionSaveData.DebugName} because its prefab path is not in the DB : {descriptionSaveData.PrefabPath}");
                        continue;
                    }

                    GameObject newCharObj = catalogInfo.CreateNewObject(GlobalGameData.Instance.transform,
                        Vector3.zero, Quaternion.identity, false);
                    
                    //restore without an id reference
                    PersistenceService.RestoreGameObject(newCharObj, descriptionSaveData, true);

                    // The description is read after RestoreGameObject, so the key below is the
                    // restored component's GuidId rather than the saved map key.
                    CharacterDescriptionComponent characterDescription =
                        newCharObj.GetComponent<CharacterDescriptionComponent>();
                    
                    // A portrait is loaded only when bytes were saved for it; otherwise the
                    // character keeps whatever thumbnail the prefab gives.
                    if (serializedChar.PortraitThumbnailBytes != null)
                    {
                        characterDescription.LoadThumbnail(ThumbnailService.ThumbnailType.Portrait, serializedChar.PortraitThumbnailBytes);
                    }

                    mGuidToCharacterDescription[characterDescription.GuidId] = characterDescription;

                    ProfessionComponent profession = newCharObj.GetComponent<ProfessionComponent>();

                    if (profession != null)
                    {
                        mDiscoveredProfessions.Add(profession.CurrentProfessionType);
                    }

                    // OnRestore is sent only after registration and profession tracking, so
                    // receivers can already find the character through this class. No receiver is
                    // required.
                    newCharObj.SendMessage("OnRestore", SendMessageOptions.DontRequireReceiver);
                }
            }

            //save memory:
            mGuidToCharacterSaveMap = null;

            // The set is rebuilt from the saved list, and the list is then nulled so only the set
            // is used until the next OnBeforeSave.
            if (mUnlockedDecorations != null)
            {
                mUnlockedDecorationsSet = new HashSet<string>(mUnlockedDecorations);
            }
            mUnlockedDecorations = null;
        }

        /// <summary>
        /// Rebuilds the save map from scratch on each save, one SerializedCharacter per live
        /// description. Each description's game object is saved with 0 as the first argument, and
        /// load restores it through RestoreGameObject with true as the third.
        /// </summary>
        public void OnBeforeSave()
        {
            mGuidToCharacterSaveMap = new Dictionary<Guid, SerializedCharacter>();

            foreach (CharacterDescriptionComponent description in mGuidToCharacterDescription.Values)
            {
                SerializedCharacter serializedChar = new SerializedCharacter();
                serializedChar.GuidId = description.GuidId;
                serializedChar.PremadeId = description.PremadeId;
                serializedChar.FullName = description.FullName;
                serializedChar.IsFemale = description.IsFemale;
                serializedChar.CurrentLevelName = description.LastInstantiatedInLevelName;
                serializedChar.PortraitThumbnailBytes = description.GetThumbnailBytes(ThumbnailService.ThumbnailType.Portrait);

                serializedChar.DescriptionSaveData =
                    PersistenceService.SaveGameObject(0, description.gameObject);

                // This is only a warning; the character is still saved.
                if (description.GetComponent<ObjectIdComponent>() != null)
                {
                    Debug.LogWarning($"Object Id component present on char description {description.FullName} When saving. This will cause issues");
                }

                mGuidToCharacterSaveMap[serializedChar.GuidId] = serializedChar;
            }

            // Snapshots the runtime set into the persisted list. OnAfterSave discards both the
            // list and the map again.
            mUnlockedDecorations = new List<string>(mUnlockedDecorationsSet);
        }

        public void OnAfterSave()
        {
            //save memory while the game is running postsave
            mGuidToCharacterSaveMap = null;
            mUnlockedDecorations = null;
        }

        /// <summary>
        /// Returns null for an unknown Guid.
        /// </summary>
        public CharacterDescriptionComponent GetCharacterDescription(Guid characterId)
        {
            CharacterDescriptionComponent desc;
            if (mGuidToCharacterDescription.TryGetValue(characterId, out desc))
            {
                return desc;
            }

            return null;
        }

        /// <summary>
        /// Returns false and changes nothing when the Guid is already registered. If the premade id
        /// is already linked to another Guid, it also returns false, but the description and its
        /// profession are already registered at that point; the premade link keeps the old Guid.
        /// For example, with premade 5 linked to Guid A, adding Guid B with premade 5 registers B,
        /// logs an error and returns false.
        /// </summary>
        public bool AddCharacterDescription(CharacterDescriptionComponent description)
        {
            int premadeId = description.PremadeId;
            Guid id = description.GuidId;

            if (mGuidToCharacterDescription.ContainsKey(id))
            {
                return false;
            }

            mGuidToCharacterDescription[id] = description;

            ProfessionComponent profession = description.GetComponent<ProfessionComponent>();
            if (profession != null)
            {
                mDiscoveredProfessions.Add(profession.CurrentProfessionType);
            }

            if (mPremadeIdToGuid.ContainsKey(premadeId) && !id.Equals(mPremadeIdToGuid[premadeId]))
            {
                //something real bad happened here, someone re-added a premade character with a new id?
                Debug.LogError(
                    $"Premade id {premadeId.ToString()} is already linked to a guid {mPremadeIdToGuid[premadeId].ToString()} description name = {description.FullName}",
                    description.gameObject);
                return false;
            }

            mPremadeIdToGuid[premadeId] = id;
            
            return true;
        }

        /// <summary>
        /// Returns null both when the premade id is unlinked and when it is linked to a Guid that
        /// has no live description, such as a character skipped during load.
        /// </summary>
        public CharacterDescriptionComponent GetCharacterDescriptionLinkedToPremadeId(int premadeId)
        {
            if (!mPremadeIdToGuid.ContainsKey(premadeId))
            {
                return null;
            }

            return GetCharacterDescription(mPremadeIdToGuid[premadeId]);
        }

        public bool IsPremadeIdUsed(int premadeId)
        {
            return mPremadeIdToGuid.ContainsKey(premadeId);
        }

        /// <summary>
        /// Returns Guid.Empty when the premade id has no link.
        /// </summary>
        public Guid GetGuidForPremadeId(int premadeId)
        {
            if (mPremadeIdToGuid.TryGetValue(premadeId, out Guid guid))
            {
                return guid;
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Replaces all earlier requests rather than merging with them. Every traveler is mapped to
        /// the same level, and duplicate Guids collapse into one entry.
        /// </summary>
        public void RequestLevelChanges(IEnumerable<Guid> travelers, string newLevel)
        {
            mCharacterLevelChangeRequests = new Dictionary<Guid, string>();
            foreach (Guid c in travelers)
            {
                mCharacterLevelChangeRequests[c] = newLevel;
            }
        }

        public void ClearLevelChangeRequests()
        {
            mCharacterLevelChangeRequests.Clear();
        }

        /// <summary>
        /// Returns the live dictionary view, so adding a character while a caller is still
        /// enumerating it throws InvalidOperationException.
        /// </summary>
        public IEnumerable<CharacterDescriptionComponent> GetAllCharacters()
        {
            return mGuidToCharacterDescription.Values;
        }

        public IEnumerable<Guid> GetAllCharacterGuids()
        {
            return mGuidToCharacterDescription.Keys;
        }

        /// <summary>
        /// Returns the internal set itself, so callers that modify it change this object's state.
        /// </summary>
        public HashSet<ProfessionType> GetDiscoveredProfessions()
        {
            return mDiscoveredProfessions;
        }

        public bool IsUnlocked(string asset)
        {
            return mUnlockedDecorationsSet.Contains(asset);
        }

        /// <summary>
        /// Adding an asset that is already unlocked does not change the set, but the delayed unlock
        /// event still fires when an EventsManager exists.
        /// </summary>
        public void UnlockAsset(string asset)
        {
            mUnlockedDecorationsSet.Add(asset);

            if (Services.EventsManager != null)
            {
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGlobalAssetUnlocked);
            }
        }

        /// <summary>
        /// Matches against each description's LastInstantiatedInLevelName. levelName must be
        /// non-null because Equals is called on it.
        /// </summary>
        public IEnumerable<CharacterDescriptionComponent> GetCharactersSavedInLevel(string levelName)
        {
            List<CharacterDescriptionComponent> characters = new List<CharacterDescriptionComponent>();

            foreach (CharacterDescriptionComponent description in mGuidToCharacterDescription.Values)
            {
                if (levelName.Equals(description.LastInstantiatedInLevelName))
                {
                    characters.Add(description);
                }
            }

            return characters;
        }

        /// <summary>
        /// A request whose Guid has no live description adds a null entry, because
        /// GetCharacterDescription returns null for it.
        /// </summary>
        public IEnumerable<CharacterDescriptionComponent> GetCharactersTravelingToLevel(string levelName)
        {
            List<CharacterDescriptionComponent> characters = new List<CharacterDescriptionComponent>();

            foreach (KeyValuePair<Guid, string> kv in mCharacterLevelChangeRequests)
            {
                if (levelName.Equals(kv.Value))
                {
                    characters.Add(GetCharacterDescription(kv.Key));
                }
            }

            return characters;
        }
    }
}
