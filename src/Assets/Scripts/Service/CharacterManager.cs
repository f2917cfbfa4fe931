/*
 * Tracks the characters in the current level under two keys, a long object id and a Guid from the
 * character description, along with the set of player-controllable characters, a selection of at
 * most 14 of them and six persisted selection groups. ServiceInit must run first: it parses the
 * name lists and loads each faction's premade character set, which the description-picking,
 * random-generation and stat lookups then read. ServiceStart fills any group slot still null, and
 * OnCharactersLoaded later drops group members whose characters were not loaded. Premade ids are
 * drawn at random from a faction's unused pool and topped up with generated characters when too
 * few match. Save and load helpers move descriptions into GlobalGameData, restore the characters
 * saved in this level and spawn those travelling into it, and most state changes are announced
 * through delayed events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Interactions;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Service
{
	/// <summary>
	/// Object ids come from GetObjectId on the GameObject, and Guids come from
	/// CharacterDescriptionComponent.GuidId; the two dictionaries below link them.
	/// </summary>
	[DisallowMultipleComponent]
	public class CharacterManager : MonoBehaviour, IService, IPersistable
	{
		/// <summary>
		/// AddToSelectedList returns false once the selection holds this many ids.
		/// </summary>
		public const int kMaxSelectedAtSameTime = 14;
		/// <summary>
		/// Length of mSelectionGroups, so valid group indexes are 0 to 5.
		/// </summary>
		public const int kMaxSelectionGroups = 6;
		/// <summary>
		/// GetFirstEmptyGroupIndex starts its search at 1 so it never hands out this index.
		/// </summary>
		public const int kReservedGroupIndex = 0;

		/// <summary>
		/// Serializable so the PredefinedCharacters array can be filled in the Unity inspector.
		/// </summary>
		[Serializable]
		public class FactionCharacterDefPair
		{
			public FactionManager.FactionType Faction;
			public TextAsset Characters;
			public PredefinedCharacterSet LoadedCharacterSet;
			public CharacterCustomizationTuning CustomizerTuning;

			public const string kStatFieldNamePrefix = "#";

			/// <summary>
			/// Replaces any previously loaded set by parsing the Characters text asset for this
			/// faction, so Characters must be assigned.
			/// </summary>
			public void Load()
			{
				LoadedCharacterSet = new PredefinedCharacterSet();
				LoadedCharacterSet.LoadFromFile(Characters.text, Faction);
			}
		}

		/// <summary>
		/// Written by AddCharacter and cleared per id in RemoveCharacter; every lookup by object id
		/// passes through here first.
		/// </summary>
		private readonly Dictionary<long, Guid> mObjectIdToCharacterId = new Dictionary<long, Guid>();
		/// <summary>
		/// Values can be destroyed Unity objects, which is why SaveGlobalCharacters checks the
		/// GameObject against null.
		/// </summary>
		private readonly Dictionary<Guid, GameObject> mAllCharacters = new Dictionary<Guid, GameObject>();
		/// <summary>
		/// Membership is what allows an id into mSelectedList.
		/// </summary>
		private readonly HashSet<long> mPlayerControllableCharacters = new HashSet<long>();
		/// <summary>
		/// Built in ServiceInit with Dictionary.Add, so two entries for the same faction throw
		/// ArgumentException.
		/// </summary>
		private readonly Dictionary<FactionManager.FactionType, FactionCharacterDefPair> mFactionPredefinedChars =
			new Dictionary<FactionManager.FactionType, FactionCharacterDefPair>();

		/// <summary>
		/// Kept sorted by CompareProfessionsForInt64Id after every add or removal.
		/// </summary>
		private readonly List<long> mSelectedList = new List<long>();
		/// <summary>
		/// Slots can be null until ServiceStart runs, and restored groups can hold ids of
		/// characters that are not loaded until OnCharactersLoaded prunes them.
		/// </summary>
		[PersistedField]
		private List<long>[] mSelectionGroups = new List<long>[kMaxSelectionGroups];

		[SerializeField]
		private CharacterSpawnPoint m_DefaultCharacterSpawner = null;

		public TextAsset FemaleFirstNames;
		public TextAsset MaleFirstNames;
		public FactionCharacterDefPair[] PredefinedCharacters;

		private string[] mAllFemaleFirstNames;
		private string[] mAllMaleFirstNames;

		/// <summary>
		/// Splitting on both separators handles Windows and Unix line endings, and
		/// RemoveEmptyEntries drops blank lines.
		/// </summary>
		private static string[] kSeparators = {"\r\n", "\n"};

		public int NumPlayerControlledCharacters
		{
			get { return mPlayerControllableCharacters.Count; }
		}

		/// <summary>
		/// Set only by SetCurrentSelectedAsGroup and SelectGroup; clearing the selection leaves it
		/// unchanged.
		/// </summary>
		public int CurrentSelectionGroup { get; private set; }

		public bool IsControllingEntireGroup
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// The stopwatch only brackets the work. Null text assets or a null PredefinedCharacters
		/// array make this throw.
		/// </summary>
		public void ServiceInit()
		{
			var stopWatch = new Stopwatch();
			stopWatch.Start();

			// GenerateName indexes these arrays; int Random.Range(0, 0) returns 0, so an empty
			// name file makes it throw.
			mAllFemaleFirstNames = FemaleFirstNames.text.Split(kSeparators, StringSplitOptions.RemoveEmptyEntries);
			mAllMaleFirstNames = MaleFirstNames.text.Split(kSeparators, StringSplitOptions.RemoveEmptyEntries);

			for (int faction = 0; faction < PredefinedCharacters.Length; faction++)
			{
				mFactionPredefinedChars.Add(PredefinedCharacters[faction].Faction, PredefinedCharacters[faction]);
				PredefinedCharacters[faction].Load();
			}

			stopWatch.Stop();
		}

		/// <summary>
		/// Existing non-null lists are kept, which preserves groups restored into the persisted
		/// field; the group methods index slots without null checks, so they need this to have run.
		/// </summary>
		public void ServiceStart()
		{
			for (int i = 0; i < mSelectionGroups.Length; i++)
			{
				if (mSelectionGroups[i] == null)
				{
					mSelectionGroups[i] = new List<long>();
				}
			}
		}

		/// <summary>
		/// Because the list overload tops up the shortfall with a generated character, this returns
		/// 0 only when the faction has no loaded set.
		/// </summary>
		public int GetUnusedSimpleCharacterDescription(FactionManager.FactionType factionType, 
			SimpleCharacterDescription.Rarity requiredRarity, HashSet<ProfessionType> allowedProfessions, SimpleCharacterDescription.CharacterFlags requiredFlags)
		{
			var allUnused = GetUnusedSimpleCharacterDescription(factionType, requiredRarity, allowedProfessions, requiredFlags, 1);
			if (allUnused.Count > 0)
			{
				return allUnused[0];
			}

			return 0;
		}

		/// <summary>
		/// Returns null rather than an empty sequence for an unregistered faction.
		/// </summary>
		public IEnumerable<int> GetAllUnusedPremadeIds(FactionManager.FactionType factionType)
		{
			FactionCharacterDefPair factionChars;
			if (!mFactionPredefinedChars.TryGetValue(factionType, out factionChars))
			{
				return null;
			}

			return factionChars.LoadedCharacterSet.GetUnusedRandomIds();
		}

		/// <summary>
		/// A null set accepts only characters whose initial profession is None, while an empty set
		/// accepts none.
		/// </summary>
		private bool MatchesAllowedProfessions(SimpleCharacterDescription desc, HashSet<ProfessionType> allowedProfessions)
		{
			ProfessionType professionType = desc.InitialProfession;
			if (allowedProfessions == null)
			{
				return professionType == ProfessionType.None;
			}

			return allowedProfessions.Contains(professionType);
		}

		/// <summary>
		/// Samples without replacement from a copy of the unused ids: each pass draws a random
		/// index, keeps the id if it passes the rarity, flag and profession filters, and removes it
		/// either way, so each id is tested at most once and the loop stops when count is reached
		/// or the pool is empty. An unknown faction returns an empty list.
		/// </summary>
		public List<int> GetUnusedSimpleCharacterDescription(FactionManager.FactionType factionType,
			SimpleCharacterDescription.Rarity requiredRarity, HashSet<ProfessionType> allowedProfessions, SimpleCharacterDescription.CharacterFlags requiredFlags, int count)
		{
			List<int> result = new List<int>();
			FactionCharacterDefPair factionChars;
			if (!mFactionPredefinedChars.TryGetValue(factionType, out factionChars))
			{
				return result;
			}

			List<int> unused = new List<int>(factionChars.LoadedCharacterSet.GetUnusedRandomIds());
			while (unused.Count > 0 && result.Count < count)
			{
				// The integer Random.Range excludes its maximum, so the index is always within 0
				// to Count - 1.
				int randomIndex = UnityEngine.Random.Range(0, unused.Count);
				int id = unused[randomIndex];
				SimpleCharacterDescription simpleCharacterDescription = factionChars.LoadedCharacterSet.GetDescription(id);
				if (simpleCharacterDescription != null)
				{
					// Rarity is tested as bit flags: Unknown accepts everything, otherwise a
					// single shared bit is enough.
					if (requiredRarity == SimpleCharacterDescription.Rarity.Unknown ||
						(requiredRarity & simpleCharacterDescription.CharRarity) != 0)
					{
						if (requiredFlags == SimpleCharacterDescription.CharacterFlags.NONE || simpleCharacterDescription.HasFlag(requiredFlags))
						{
							if (MatchesAllowedProfessions(simpleCharacterDescription, allowedProfessions))
							{
								result.Add(id);
							}
						}
					}

				}

				// Removing the index even after a rejection keeps the same id from being drawn
				// again.
				unused.RemoveAt(randomIndex);
			}

			// Example: with count 3 and two matching premades, this loop runs once and adds one
			// generated character whose id was registered in the faction set by
			// GenerateRandomCharacter.
			for (int i = result.Count; i < count; i++)
			{
				//not enough predefined, throw in some random ones
				SimpleCharacterDescription randomDesc = GenerateRandomCharacter(factionType, null);
				Debug.Log("Forced To Generate a Random Character: " + randomDesc.FullName + "(" + randomDesc.PremadeId + ")");
				if (allowedProfessions != null)
				{
					foreach (ProfessionType profession in allowedProfessions)
					{
						randomDesc.InitialProfession = profession;
					}
				}

				result.Add(randomDesc.PremadeId);
			}

			return result;
		}

		/// <summary>
		/// Takes the first four bytes of a new Guid as an int, so the id can be negative; it is not
		/// checked against existing ids.
		/// </summary>
		private Int32 GenerateIntId()
		{
			return BitConverter.ToInt32(Guid.NewGuid().ToByteArray(), 0);
		}

		/// <summary>
		/// Indexing mFactionPredefinedChars throws KeyNotFoundException for an unregistered
		/// faction. The new description is added to the faction set, so later GetDescription calls
		/// with its PremadeId find it.
		/// </summary>
		public SimpleCharacterDescription GenerateRandomCharacter(FactionManager.FactionType factionType, string nameOverride)
		{


			SimpleCharacterDescription desc = new SimpleCharacterDescription(GenerateIntId());
			// Random.value lies in 0 to 1, so this picks female roughly half the time.
			desc.IsFemale = UnityEngine.Random.value > 0.5;

			if (string.IsNullOrEmpty(nameOverride))
			{
				desc.FullName = GenerateName(desc.IsFemale);
			}
			else
			{
				desc.FullName = nameOverride;
			}

			FactionCharacterDefPair factionCharDefPair = mFactionPredefinedChars[factionType];
			if (factionCharDefPair.CustomizerTuning != null)
			{
				factionCharDefPair.CustomizerTuning.RandomizeCharacter(desc);
			}
			else
			{
				// Without customizer tuning, every stat listed for the faction gets a random
				// value.
				int numStats = mFactionPredefinedChars[factionType].LoadedCharacterSet.PredefinedStats.Length;
				desc.Stats = new int[numStats];
				for (int statIdx = 0; statIdx < numStats; statIdx++)
				{
					// The integer overload excludes the maximum, giving values 1 to 4.
					desc.Stats[statIdx] = UnityEngine.Random.Range(1, 5);
				}
			}

			desc.DefaultFaction = factionType;
			mFactionPredefinedChars[factionType].LoadedCharacterSet.AddRandomlyGeneratedCharacter(desc);

			return desc;
		}

		/// <summary>
		/// Returns only a first name from the lists parsed in ServiceInit.
		/// </summary>
		public string GenerateName(bool isFemale)
		{
			if (isFemale)
			{
				string first = mAllFemaleFirstNames[UnityEngine.Random.Range(0, mAllFemaleFirstNames.Length)];
				return first;
			}
			string firstName = mAllMaleFirstNames[UnityEngine.Random.Range(0, mAllMaleFirstNames.Length)];

			return firstName;
		}

		/// <summary>
		/// A REPEATABLE description is cloned under a fresh id so several characters can use the
		/// same premade without sharing one description object; other descriptions are returned as
		/// stored. Returns null for an unknown faction or id.
		/// </summary>
		public SimpleCharacterDescription GetSimpleCharacterDescription(FactionManager.FactionType factionType, int id)
		{
			if (mFactionPredefinedChars.ContainsKey(factionType))
			{
				SimpleCharacterDescription value = mFactionPredefinedChars[factionType].LoadedCharacterSet.GetDescription(id);
				if (value != null && value.HasFlag(SimpleCharacterDescription.CharacterFlags.REPEATABLE))
				{
					SimpleCharacterDescription newDesc = new SimpleCharacterDescription(GenerateIntId());
					newDesc.CloneFrom(value);
					return newDesc;
				}
				return value;
			}

			return null;
		}

		/// <summary>
		/// Throws for an unregistered faction or an index outside the faction's stat list.
		/// </summary>
		public StatType GetPredefinedStatAtIndex(FactionManager.FactionType factionType, int index)
		{
			return mFactionPredefinedChars[factionType].LoadedCharacterSet.PredefinedStats[index];
		}

		public StatType[] GetPredefinedStatTypes(FactionManager.FactionType factionType)
		{
			return mFactionPredefinedChars[factionType].LoadedCharacterSet.PredefinedStats;
		}

		/// <summary>
		/// Rank is profession sort ordinal plus level, and yRank - xRank puts higher ranks first.
		/// Example: ordinal 2 at level 3 ranks 5, ordinal 1 at level 1 ranks 2, so the result is -3
		/// and the first character sorts ahead. Missing descriptions or professions count as equal.
		/// </summary>
		int CompareProfessionsForInt64Id(long xId, long yId)
		{
			CharacterDescriptionComponent x = GetCharacterDescription(xId);
			CharacterDescriptionComponent y = GetCharacterDescription(yId);

			if (x == null || y == null)
			{
				return 0;
			}

			ProfessionComponent xProf = x.GetComponent<ProfessionComponent>();
			ProfessionComponent yProf = y.GetComponent<ProfessionComponent>();

			if (xProf == null || yProf == null)
			{
				return 0;
			}

			int xRank = (int)xProf.CurrentProfessionTuning.SortOrdinal + xProf.Level;
			int yRank = (int)yProf.CurrentProfessionTuning.SortOrdinal + yProf.Level;

			return yRank - xRank;
		}

		/// <summary>
		/// Rejects ids that are not controllable, already selected, or over the cap. The first
		/// selected id also becomes the UI's selected object.
		/// </summary>
		public bool AddToSelectedList(long objectId)
		{
			if (!IsPlayerControllableCharacter(objectId))
			{
				return false;
			}

			if (mSelectedList.Contains(objectId))
			{
				return false;
			}

			if (mSelectedList.Count >= kMaxSelectedAtSameTime)
			{
				return false;
			}

			mSelectedList.Add(objectId);

			// The groups tip fires on a first selection only after day 2, but on every further
			// addition.
			if (mSelectedList.Count == 1)
			{
				Services.UI.SetSelectedObject(objectId);
				if (Services.DateTime.Days > 2)
				{
					Services.Tips.TryTriggerTip("Tip_Groups");
				}
			}
			else
			{
				Services.Tips.TryTriggerTip("Tip_Groups");
			}

			// sort the list for display purposes
			mSelectedList.Sort(CompareProfessionsForInt64Id);

			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterSelectChanged);

			return true;
		}

		/// <summary>
		/// Fires the change event even when the list was already empty; passing 0 clears the UI
		/// selection.
		/// </summary>
		public void ClearSelectedList()
		{
			mSelectedList.Clear();
			Services.UI.SetSelectedObject(0);

			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterSelectChanged);
		}

		/// <summary>
		/// If the character is not controllable, this leaves nothing selected.
		/// </summary>
		public void SetAsOnlySelectedCharacter(GameObject character)
		{
			ClearSelectedList();

			AddToSelectedList(character.GetObjectId());
		}

		public bool IsSelected(long objectId)
		{
			return mSelectedList.Contains(objectId);
		}

		public bool HasAnyCharacterSelected()
		{
			return mSelectedList.Count > 0;
		}

		public Int32 GetNumCharactersSelected()
		{
			return mSelectedList.Count;
		}

		/// <summary>
		/// Ids whose character is no longer registered are skipped.
		/// </summary>
		public List<GameObject> GetInteractionQueueCharacters()
		{
			List<GameObject> result = new List<GameObject>();
			if (Services.CharacterManager.IsControllingEntireGroup)
			{
				foreach (long objectId in mSelectedList)
				{
					GameObject nGO = GetCharacter(objectId);
					if (nGO != null)
					{
						result.Add(nGO);
					}
				}
			}
			else
			{
				GameObject nSelectedObj = Services.UI.GetSelectedObject();
				if (nSelectedObj != null && IsSelected(Services.UI.SelectedObjectId))
				{
					result.Add(nSelectedObj);
				}
			}

			return result;
		}

		public List<GameObject> GetSelectedCharactersList()
		{
			List<GameObject> result = new List<GameObject>();
			foreach (long objectId in mSelectedList)
			{
				GameObject nGO = GetCharacter(objectId);
				if (nGO != null)
				{
					result.Add(nGO);
				}
			}

			return result;
		}

		/// <summary>
		/// Selected ids with no Guid mapping are left out.
		/// </summary>
		public IEnumerable<Guid> GetSelectedCharacterGuids()
		{
			List<Guid> result = new List<Guid>();
			foreach (long objectId in mSelectedList)
			{
				Guid charId;
				if (mObjectIdToCharacterId.TryGetValue(objectId, out charId))
				{
					result.Add(charId);
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the stored list itself, not a copy, or null for an out-of-range index.
		/// </summary>
		public IEnumerable<long> GetGroup(int groupIndex)
		{
			if (groupIndex < 0 || groupIndex >= mSelectionGroups.Length)
			{
				return null;
			}

			return mSelectionGroups[groupIndex];
		}

		public void ClearSelectionGroup(int groupIndex)
		{
			if (groupIndex < 0 || groupIndex >= mSelectionGroups.Length)
			{
				return;
			}

			mSelectionGroups[groupIndex].Clear();

			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kSelectionGroupChanged);
		}

		/// <summary>
		/// The group gets a copy, so later selection changes do not alter it; this also makes it
		/// the current group.
		/// </summary>
		public void SetCurrentSelectedAsGroup(int groupIndex)
		{
			if (groupIndex < 0 || groupIndex >= mSelectionGroups.Length)
			{
				return;
			}

			mSelectionGroups[groupIndex] = new List<long>(mSelectedList);
			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kSelectionGroupChanged);

			CurrentSelectionGroup = groupIndex;
			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGroupSelected);
		}

		/// <summary>
		/// The event fires only when the id was actually in the group.
		/// </summary>
		public void RemoveFromGroup(int groupIndex, long objectId)
		{
			if (groupIndex < 0 || groupIndex >= mSelectionGroups.Length)
			{
				return;
			}

			if (mSelectionGroups[groupIndex].Remove(objectId))
			{
				Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kSelectionGroupChanged);
			}
		}

		/// <summary>
		/// Contains keeps a group free of duplicate ids.
		/// </summary>
		public void AddToGroup(int groupIndex, long objectId)
		{
			if (groupIndex < 0 || groupIndex >= mSelectionGroups.Length)
			{
				return;
			}

			if (!mSelectionGroups[groupIndex].Contains(objectId))
			{
				mSelectionGroups[groupIndex].Add(objectId);
				Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kSelectionGroupChanged);
			}
		}

		/// <summary>
		/// Returns -1 when groups 1 to 5 all have members.
		/// </summary>
		public int GetFirstEmptyGroupIndex()
		{
			// note: we skip 0 because it's the 'reserved' group
			for (int i = 1; i < mSelectionGroups.Length; i++)
			{
				if (mSelectionGroups[i].Count <= 0)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns -1 for an out-of-range index, which callers can tell apart from an empty group's
		/// 0.
		/// </summary>
		public int GetGroupSize(int groupIndex)
		{
			if (groupIndex < 0 || groupIndex >= mSelectionGroups.Length)
			{
				return -1;
			}

			return mSelectionGroups[groupIndex].Count;
		}

		/// <summary>
		/// This method does not range-check groupIndex, so an index outside 0 to 5 throws. An empty
		/// group leaves the selection untouched.
		/// </summary>
		public void SelectGroup(int groupIndex)
		{
			if (mSelectionGroups[groupIndex].Count > 0)
			{
				ClearSelectedList();

				// Note: we must iterate like this since it's a 'fool proof' method for inserting at the right place with the right sorting
				foreach (long currObjId in mSelectionGroups[groupIndex])
				{
					AddToSelectedList(currObjId);
				}
				CurrentSelectionGroup = groupIndex;

				Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kGroupSelected);
			}
		}

		/// <summary>
		/// Calling this again for the same character overwrites both mappings. It does not make the
		/// character controllable; MakePlayerControllable does that.
		/// </summary>
		public void AddCharacter(CharacterInstanceComponent character)
		{
			long objectId = character.gameObject.GetObjectId();

			CharacterDescriptionComponent desc = character.Description;
			Guid charId = desc.GuidId;
			mObjectIdToCharacterId[objectId] = charId;
			mAllCharacters[charId] = character.gameObject;
			if (desc.SaveDescriptionInGlobalData)
			{
				SaveCharacterDescriptionInGlobalData(desc);
			}

			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterAddedOrRemoved);
		}

		/// <summary>
		/// Moves the description's transform under GlobalGameData.Instance at the origin and
		/// registers it in the global character data.
		/// </summary>
		public void SaveCharacterDescriptionInGlobalData(CharacterDescriptionComponent charDesc)
		{
			charDesc.transform.parent = GlobalGameData.Instance.transform;
			charDesc.transform.SetPositionAndRotation(Vector3.zero, Quaternion.identity);
			GlobalGameData.Instance.CharactersData.AddCharacterDescription(charDesc);
		}

		/// <summary>
		/// Remove a character instance from this manager. Note that the character description will still be kept.
		/// </summary>
		public void RemoveCharacter(long objectId)
		{
			Guid charId;
			if (mObjectIdToCharacterId.TryGetValue(objectId, out charId))
			{
				//this should always be the case

				mObjectIdToCharacterId.Remove(objectId);
				// Controllable status, selection and group membership are cleared only when the
				// Guid was also registered.
				if (mAllCharacters.Remove(charId))
				{
					RemovePlayerControllableCharacter(objectId);

					Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterAddedOrRemoved);

					for (int i = 0; i < mSelectionGroups.Length; i++)
					{
						RemoveFromGroup(i, objectId);
					}
				}

			}
		}

		/// <summary>
		/// True only when the id is mapped and the global data holds a description with that Guid.
		/// </summary>
		public bool IsGlobalSavedCharacter(long objectId)
		{
			Guid charId;
			if (!mObjectIdToCharacterId.TryGetValue(objectId, out charId))
			{
				return false;
			}

			if (GlobalGameData.Instance.CharactersData.GetCharacterDescription(charId)==null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns null when either the object id or its Guid is no longer registered.
		/// </summary>
		public GameObject GetCharacter(long objectId)
		{
			Guid charId;
			if (mObjectIdToCharacterId.TryGetValue(objectId, out charId))
			{
				return GetCharacter(charId);
			}

			return null;
		}
		public GameObject GetCharacter(Guid guidId)
		{
			GameObject value;
			if (mAllCharacters.TryGetValue(guidId, out value))
			{
				return value;
			}

			return null;
		}

		public CharacterDescriptionComponent GetCharacterDescription(Guid guidId)
		{
			GameObject value;
			if (mAllCharacters.TryGetValue(guidId, out value))
			{
				// Assumes every registered GameObject carries a CharacterInstanceComponent.
				return value.GetComponent<CharacterInstanceComponent>().Description;
			}

			return null;
		}

		public CharacterDescriptionComponent GetCharacterDescription(long objectId)
		{
			Guid charId;
			if (mObjectIdToCharacterId.TryGetValue(objectId, out charId))
			{
				return GetCharacterDescription(charId);
			}

			return null;
		}

		/// <summary>
		/// The description must live on a separate GameObject from the instance. The added event is
		/// sent immediately with the object id, and the others are delayed.
		/// </summary>
		public void MakePlayerControllable(CharacterInstanceComponent character)
		{
			GameObject charGo = character.gameObject;
			long id = charGo.GetObjectId();

			if (!mPlayerControllableCharacters.Contains(id))
			{
				mPlayerControllableCharacters.Add(id);

				CharacterDescriptionComponent charDesc = character.Description;

				if (charGo == charDesc.gameObject)
				{
					Debug.LogError(character.name + " cannot be correctly made into a controllable player character because its character description component is not in a separate gameobject from its character instance");
					return;
				}

				Services.EventsManager.TriggerEvent(GlobalEventType.kPlayerControllableCharacterAdded, new ObjectIdEventData(id));
				Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kDelayedPlayerControllableCharacterAdded, charGo.GetInstanceID());
				Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kProfLevelOrTalentsChanged);
			}
		}

		/// <summary>
		/// When the removed id was selected, the UI selection moves to the first remaining id; if
		/// none remain, the UI selection is left as it was. Removal events are skipped while
		/// services shut down.
		/// </summary>
		public void RemovePlayerControllableCharacter(long id)
		{
			if (mPlayerControllableCharacters.Contains(id))
			{
				mPlayerControllableCharacters.Remove(id);

				if (mSelectedList.Remove(id))
				{
					// sort the selected list in case it changed
					mSelectedList.Sort(CompareProfessionsForInt64Id);

					if (mSelectedList.Count > 0)
					{
						Services.UI.SetSelectedObject(mSelectedList[0]);
					}

					Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kCharacterSelectChanged);
				}

				if (!Services.IsShuttingDown)
				{
					Services.EventsManager.TriggerEvent(GlobalEventType.kPlayerControllableCharacterRemoved, new ObjectIdEventData(id));
					Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kProfLevelOrTalentsChanged);
				}
			}
		}

		public bool IsPlayerControllableCharacter(GameObject actor)
		{
			long id = actor.GetObjectId();

			return mPlayerControllableCharacters.Contains(id);
		}

		public bool IsPlayerControllableCharacter(long id)
		{
			return mPlayerControllableCharacters.Contains(id);
		}

		/// <summary>
		/// Returns the internal set itself, typed as IEnumerable.
		/// </summary>
		public IEnumerable<long> GetPlayerControllableCharacterIds()
		{
			return mPlayerControllableCharacters;
		}

		public IEnumerable<Guid> GetPlayerControllableCharacterGuids()
		{
			List<Guid> result = new List<Guid>();
			foreach (long objectId in mPlayerControllableCharacters)
			{
				Guid charId;
				if (mObjectIdToCharacterId.TryGetValue(objectId, out charId))
				{
					result.Add(charId);
				}
			}

			return result;
		}

		public List<CharacterDescriptionComponent> GetPlayerControllableCharacterDescriptions()
		{
			List<CharacterDescriptionComponent> result = new List<CharacterDescriptionComponent>();
			foreach (Guid guid in GetPlayerControllableCharacterGuids())
			{
				result.Add(GetCharacterDescription(guid));
			}

			return result;
		}

		public IEnumerable<GameObject> GetAllCharacters()
		{
			return mAllCharacters.Values;
		}

		public int GetSelectableCharacterCount()
		{
			return mPlayerControllableCharacters.Count;
		}

		/// <summary>
		/// Delegates to the serialized spawner, so m_DefaultCharacterSpawner must be assigned.
		/// </summary>
		public GameObject SpawnPlayerCharacter(int premadeId, Vector3 position, 
			Quaternion quaterion)
		{
			return m_DefaultCharacterSpawner.Spawn(premadeId, position, quaterion);
		}

		public void SaveGlobalCharacters(CharactersSaveData globalCharacters)
		{
			foreach (CharacterDescriptionComponent currDesc in GlobalGameData.Instance.CharactersData.GetAllCharacters())
			{
				GameObject charObj;
				// The != null check uses Unity's overloaded comparison, so destroyed characters
				// count as absent.
				if (mAllCharacters.TryGetValue(currDesc.GuidId, out charObj) && charObj != null)
				{
					// character is in level right now
					currDesc.SaveCharacterToLevel();
				}
			}
		}

		/// <summary>
		/// Each restore has its own try/catch so one failure is logged and the rest still load;
		/// charName is read first so the log can name the character.
		/// </summary>
		public void LoadGlobalCharactersInLevel(CharactersSaveData globalCharacters)
		{
			// get all characters that are supposed to be in the level
			foreach (CharacterDescriptionComponent charDesc in globalCharacters.GetCharactersSavedInLevel(Services.Persistence.LevelName))
			{
				string charName = "Unknown";
				try
				{
					charName = charDesc.FullName;
					charDesc.RestoreCharacterInLevel();
				}
				catch (Exception e)
				{
					Debug.LogError("COuld not load character "+charName+" in level because "+e.Message);
				}
			}
		}

		/// <summary>
		/// Radius, in world units, of the random scatter around the entry point.
		/// </summary>
		public float RandomVarianceInSpawningPosition = 4.0f;

		/// <summary>
		/// Snaps the level's best entry point to a routable position within 20 units, falling back
		/// to the raw point with an error. Each arriving character is scattered around that point,
		/// queued on the autonomous go-to-town interaction, and buffed only on a fresh arrival, not
		/// a restore.
		/// </summary>
		public void LoadGlobalCharactersTravelingToLevel(CharactersSaveData globalCharacters)
		{
			Quaternion enterRotation;
			Vector3 bestEnterPoint = Services.LevelTuning.GetBestEnterPoint(out enterRotation);
			Vector3 startingCampLocation = Services.Town.StartingCampLocation;

			Vector3 routablePos;
			if (!TerrainService.GetClosestRoutablePosition(bestEnterPoint, 20.0f, out routablePos))
			{
				Debug.LogError("not a routable position for loading characters to travel: "+bestEnterPoint);
				routablePos = bestEnterPoint;
			}

			Vector3 campFacingPosition = startingCampLocation;

			foreach (CharacterDescriptionComponent charDesc in globalCharacters.GetCharactersTravelingToLevel(Services.Persistence.LevelName))
			{
				// Example: with the default 4.0, each character lands up to 4 units away on the
				// horizontal plane, at the routable point's height.
				Vector2 randomPosition = UnityEngine.Random.insideUnitCircle * RandomVarianceInSpawningPosition;
				Vector3 spawnPosition = routablePos + new Vector3(randomPosition.x, 0.0f, randomPosition.y);

				GameObject character = charDesc.InstantiateCharacter(spawnPosition,
					campFacingPosition != Vector3.zero ? Quaternion.identity : enterRotation);
				if (campFacingPosition != Vector3.zero)
				{
					character.transform.LookAt(campFacingPosition, Vector3.up);
				}

				InteractionData interactionData = new InteractionData(character, character, Interaction.InteractionPriority.AUTONOMY);
				GlobalGameData.Tuning.GoToTownInteraction2.Queue(interactionData, true);

				if (!Services.Persistence.IsRestore)
				{
					character.GetComponent<BuffComponent>().AddBuff(GlobalGameData.Tuning.InitialTravelToLevelBuff);
				}
			}

			// Requests are cleared after the loop, so each travelling character is spawned once;
			// the initial camera is then placed at the arrival point facing the camp.
			globalCharacters.ClearLevelChangeRequests();
			Services.LevelTuning.InitialCameraLookAt.position = routablePos;
			Services.LevelTuning.InitialCameraLookAt.LookAt(campFacingPosition, Vector3.up);
		}

		public void OnCharactersLoaded()
		{
			for (int i = 0; i < mSelectionGroups.Length; i++)
			{
				// Iterates a copy because RemoveFromGroup modifies the group list.
				foreach (long currObjId in new List<long>(mSelectionGroups[i]))
				{
					if (GetCharacter(currObjId) == null)
					{
						// the character isn't loaded, so remove it from the group
						RemoveFromGroup(i, currObjId);
					}
				}
			}

			// Fired even when nothing was removed, so listeners refresh after loading.
			Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kSelectionGroupChanged);
		}
	}
}
