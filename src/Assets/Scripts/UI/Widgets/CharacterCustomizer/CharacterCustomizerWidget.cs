/*
 * Runs a character-creation screen for one premade character. When a
 * kPlayerControllableCharacterAdded event carries a description whose premade id matches
 * RequiredPremade, it stores that character's guid. From then on, each action finds the character
 * by that guid and returns quietly if the character is missing or lacks
 * CharacterInstanceComponent. Part choices flow from the PartSelectionPanel children into the
 * character through UpdateCharacterParts. Trait and stat change events flow back, refreshing the
 * selectors, name, point total, trait rows and rotate buttons. Trait editing and library saving
 * use SelectItemDialog controllers that call back into this class.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.UI.Widgets.Citizens;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Trait;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Widgets.CharacterCustomizer
{
	public class CharacterCustomizerWidget : MonoBehaviour, IGlobalEventHandler
	{
		// must be set in editor
		public float ChanceFirstTraitNeutral = 0.10f;
		public float ChanceSecondTraitNeutral = 0.50f;
		public float ChanceThirdTraitPositive = 0.50f;
		public int StartingIndexNewGame = 1;
		/// <summary>
		/// Point budget for base stats: OnEvent shows this value minus the sum of the StatDisplays
		/// base values as the points remaining.
		/// </summary>
		public int MaxPointsToAllocate = 15;


		public CharacterSpawnPoint.KnownCharacterPremadeId RequiredPremade;

		public TextMeshProUGUI CharacterNameText;
		public Button EditNameButton;

		public TMP_InputField CharacterNameInput;
		public PartSelectionPanel PartSelectionPrefab;
		public TMP_InputField LibraryFileNameInput;

		public SimpleCharacterDescription.VariablePartType[] PartList;
		public LocalizedString[] PartNames;

		public CharacterCustomizationTuning PartTuning;

		public Transform SelectionParent;

		public RectTransform RotateButtons;

		/// <summary>
		/// Parallel to PartList and PartNames by index; UpdateCharacterParts pairs PartList[i] with
		/// mPartSelectors[i].
		/// </summary>
		private PartSelectionPanel[] mPartSelectors;
		public SelectItemDialog LibrarySelectionDialog;
		public SelectItemDialog CustomizationSelectionDialog;

		// set in script
		private int mStartingIndex = 1;

		private SimpleCharacterDescription mCurrentLook;
		/// <summary>
		/// Stays Empty until a matching character is added; while Empty, GetCharacter returns null
		/// and every action does nothing.
		/// </summary>
		private Guid mPremadeGuid = Guid.Empty;



		[Header("Traits")] 
		public TextMeshProUGUI[] TraitTexts;
		public Image[] TraitImages;
		public int StartingIndexNewGamePlus;

		public SelectItemDialog TraitSelectionDialog;

		[Header("Stats")] 
		public SingleStatDisplay[] StatDisplays;
		public TextMeshProUGUI PointsRemainingText;
		public LocalizedString PointsRemaining;

		private void Awake()
		{
			// Creates one panel per PartList entry, in the same order; PartNames needs at least as
			// many entries as PartList.
			mPartSelectors = new PartSelectionPanel[PartList.Length];
			for (int i = 0; i < PartList.Length; i++)
			{
				var varpart = PartList[i];
				mPartSelectors[i] = Instantiate(PartSelectionPrefab, SelectionParent);
				mPartSelectors[i].name = varpart.ToString();
				mPartSelectors[i].SetData(this, PartNames[i], PartTuning.GetPartUIData(varpart));
			}

			// The dialogs start closed and the rotate buttons start hidden; OnEvent shows the
			// buttons once a tracked character changes.
			TraitSelectionDialog.Close();
			LibrarySelectionDialog.Close();
			RotateButtons.gameObject.SetActive(false);

			EditNameButton.onClick.AddListener(ShowEditNameInput);
		}

		void Start()
		{
			Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterAdded, gameObject);
			Services.EventsManager.AddListener(GlobalEventType.kTraitsChanged, gameObject);
			Services.EventsManager.AddListener(GlobalEventType.kStatChanged, gameObject);
		}

		private GameObject GetCharacter()
		{
			if (mPremadeGuid == Guid.Empty)
				return null;
			return Services.CharacterManager.GetCharacter(mPremadeGuid);
		}

		public void UpdateCharacterParts()
		{
			GameObject foundchar = GetCharacter();
			if (foundchar == null)
				return;
			CharacterInstanceComponent comp = foundchar.GetComponent<CharacterInstanceComponent>();
			if (comp == null) 
				return;

			// Builds a fresh description from the selectors' current values, the character's
			// current traits, its base stats in the faction's predefined stat order, and its
			// existing rarity. OverrideFromCustomizer then copies it onto the character before
			// ApplyPartVisuals redraws the model.
			mCurrentLook = new SimpleCharacterDescription(0);
			for (int i = 0; i < PartList.Length; i++)
			{
				mCurrentLook.AddVariablePartData(PartList[i], mPartSelectors[i].GetChosenValue());
			}

			mCurrentLook.Traits = comp.Traits.GetAllTraits().ToArray();

			var stats = Services.CharacterManager.GetPredefinedStatTypes(comp.Description.Faction);
			var loadedStats = comp.Stats;
			mCurrentLook.Stats = new int[stats.Length];
			for (int i = 0; i < stats.Length; i++)
			{
				mCurrentLook.Stats[i] = loadedStats.GetStatData(stats[i]).BaseValue;
			}

			mCurrentLook.CharRarity = comp.Description.SimpleDescription.CharRarity;

			CharacterNameInput.text = comp.Description.FullName;
			comp.Description.SimpleDescription.OverrideFromCustomizer(mCurrentLook);
			comp.ApplyPartVisuals();
		}

		public void UpdateCharacterName()
		{
			GameObject foundchar = GetCharacter();
			if (foundchar == null)
				return;
			CharacterInstanceComponent comp = foundchar.GetComponent<CharacterInstanceComponent>();
			if (comp == null)
				return;

			// Only the SimpleDescription name is written here; elsewhere this class reads the name
			// back through comp.Description.FullName.
			comp.Description.SimpleDescription.FullName = CharacterNameInput.text;

			// deselect the input field, so when we click out the object isn't still considered selected
			if (!EventSystem.current.alreadySelecting)
				EventSystem.current.SetSelectedGameObject(null);
		}

		private void ShowEditNameInput()
		{
			// Swaps the name label for the input field and hides the edit button, then focuses the
			// field so typing starts right away.
			CharacterNameText.gameObject.SetActive(false);
			CharacterNameInput.gameObject.SetActive(true);
			EditNameButton.gameObject.SetActive(false);

			EventSystem.current.SetSelectedGameObject(CharacterNameInput.gameObject);
		}

		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			if (eventType == GlobalEventType.kPlayerControllableCharacterAdded)
			{
				var eventWithId = eventData as ObjectIdEventData;

				// Adopts the new character only if its premade id equals RequiredPremade, and
				// marks it MODIFIED at the same moment.
				var charDesc = Services.CharacterManager.GetCharacterDescription(eventWithId.ObjectId);
				if (charDesc != null && charDesc.PremadeId == (int)RequiredPremade)
				{
					mPremadeGuid = charDesc.GuidId;
					charDesc.SimpleDescription.Flags |= SimpleCharacterDescription.CharacterFlags.MODIFIED;
				}
			}
			else
			{
				// Any trait or stat change closes the open dialogs first, so they do not keep
				// showing the old state.
				if (TraitSelectionDialog.isActiveAndEnabled)
					TraitSelectionDialog.Close();
				if (LibrarySelectionDialog.isActiveAndEnabled)
					LibrarySelectionDialog.Close();

				GameObject foundchar = GetCharacter();
				if (foundchar == null)
					return;
				CharacterInstanceComponent comp = foundchar.GetComponent<CharacterInstanceComponent>();
				if (comp == null)
					return;

				RotateButtons.gameObject.SetActive(true);
				var buttonPos = RotateButtons.position;
				// Places the rotate buttons at the screen point 1.3 units below the character,
				// keeping their own z.
				var screenPos = foundchar.GetGameObjectUIScreenPosition(Vector3.down * 1.3f);
				buttonPos.x = screenPos.x;
				buttonPos.y = screenPos.y;
				RotateButtons.position = buttonPos;
				
				CharacterNameInput.text = comp.Description.FullName;

				for (int i = 0; i < mPartSelectors.Length; i++)
				{
					// Each selector moves to the character's current value for its part without
					// calling back into UpdateCharacterParts.
					mPartSelectors[i].ChangeToMatchDesc(comp.Description.SimpleDescription);
				}

				var stats = comp.Stats;

				int statSum = 0;
				for (int i = 0; i < StatDisplays.Length; i++)
				{
					var thisStat = StatDisplays[i].Stat;
					statSum += stats.GetStatData(thisStat).BaseValue;
				}

				// With a budget of 15 and base stats summing to 12, 3 points remain; at 15 or
				// more, remaining is 0 or less and tooMany is true.
				int remainingPoints = MaxPointsToAllocate - statSum;
				var tooMany = remainingPoints <= 0;
				PointsRemainingText.text = Localization.LocalizeString(PointsRemaining, remainingPoints);

				for (int i = 0; i < StatDisplays.Length; i++)
				{
					StatDisplays[i].UpdateDisplay(stats, true, tooMany);
				}

				
				var traitComp = comp.Traits;
				if (traitComp != null)
				{
					List<TraitType> traitList = new List<TraitType>(traitComp.GetAllTraits());
					
					// TraitTexts and TraitImages are paired by index; rows past the character's
					// trait count are hidden, and the others show the trait's name, icon and
					// tooltip.
					for (int i = 0; i < TraitTexts.Length; i++)
					{
						if (i >= traitList.Count)
						{
							TraitTexts[i].gameObject.SetActive(false);
							TraitImages[i].gameObject.SetActive(false);
						}
						else
						{
							TraitTexts[i].gameObject.SetActive(true);
							TraitImages[i].gameObject.SetActive(true);

							var traitDef = TraitDefinition.GetTraitDefinition(traitList[i]);
							TraitTexts[i].text = Localization.LocalizeString(traitDef.Name, foundchar);
							TraitImages[i].sprite = traitDef.Icon;
							
							// The tooltip and the button sit on the parent of each trait text.
							var tooltip = TraitTexts[i].transform.parent.GetComponent<ModelShark.TooltipTrigger>();
							tooltip.enabled = true;
							tooltip.SetText("TitleText", TraitTexts[i].text);
							tooltip.SetText("BodyText", traitDef.GetDetailedDescription(foundchar));
						}
						
						var traitButton = TraitTexts[i].transform.parent.GetComponent<Button>();
						if (traitButton != null) 
							traitButton.interactable = i >= mStartingIndex;
					}
				}
			}

		}
		
		[ContextMenu("Copy to Clipboard")]
		public void CopyToClipboard()
		{
			StringBuilder outcome = new StringBuilder();

			for (int i = 0; i < mPartSelectors.Length; i++)
			{
				outcome.Append(mPartSelectors[i].GetChosenValue());
				if (i != mPartSelectors.Length - 1)
					outcome.Append('\t');
			}

			GUIUtility.systemCopyBuffer = outcome.ToString();
		}

		public void RandomizeParts()
		{
			for (int i = 0; i < mPartSelectors.Length; i++)
			{
				// The panels only change their own index here; the single UpdateCharacterParts
				// call afterwards applies all the new parts together.
				mPartSelectors[i].ChooseRandomValid();
			}
			
			UpdateCharacterParts();
		}

		public void RandomizeTraits()
		{
			GameObject foundchar = GetCharacter();
			if (foundchar == null)
				return;
			CharacterInstanceComponent comp = foundchar.GetComponent<CharacterInstanceComponent>();
			if (comp == null)
				return;

			var traitComp = comp.Traits;
			if (traitComp != null)
			{
				// The traits are copied before RemoveAllTraits so that the first mStartingIndex of
				// them can be kept. The kept list and the index then go to
				// PartTuning.RandomizeTraits, and whatever the list holds afterwards is added
				// back.
				List<TraitType> traitList = new List<TraitType>(traitComp.GetAllTraits());
				traitComp.RemoveAllTraits();
				List<TraitType> newList = new List<TraitType>();
				
				for (int i = 0; i < mStartingIndex; i++)
				{
					newList.Add(traitList[i]);
				}
				
				PartTuning.RandomizeTraits(newList, mStartingIndex);

				foreach (TraitType randomTrait in newList)
				{
					traitComp.AddTrait(randomTrait);
				}
			}
		}

		public void ShowLibraryDialog()
		{
			// The dialog is closed first so that reopening it picks up a new controller bound to
			// the current character.
			if (LibrarySelectionDialog.isActiveAndEnabled)
				LibrarySelectionDialog.Close();

			GameObject foundchar = GetCharacter();
			if (foundchar == null)
				return;
			CharacterInstanceComponent comp = foundchar.GetComponent<CharacterInstanceComponent>();
			if (comp == null)
				return;

			// The file name field is prefilled with the character's name, and the user can edit it
			// before saving.
			LibraryFileNameInput.text = comp.Description.FullName;
			LibrarySelectionDialog.SetController(new SelectLibraryCharacterDialogController(comp, SaveCharacterToLibrary));
			LibrarySelectionDialog.Show();
		}

		public void SaveCharacterToLibrary()
		{
			GameObject foundchar = GetCharacter();
			if (foundchar == null)
				return;
			CharacterInstanceComponent comp = foundchar.GetComponent<CharacterInstanceComponent>();
			if (comp == null)
				return;

			// Pushes the current selector, trait and stat state into the description before it is
			// exported under the typed file name.
			UpdateCharacterParts();
			GlobalGameData.Instance.ExportCharacter(comp.Description, LibraryFileNameInput.text);

			LibrarySelectionDialog.Close();

			//refresh the selection dialog to list the new file wathever it was named.
			LibrarySelectionDialog.SetController(new SelectLibraryCharacterDialogController(comp, SaveCharacterToLibrary));
			LibrarySelectionDialog.Show();
		}

		public void Rotate(int direction)
		{
			GameObject foundchar = GetCharacter();
			if (foundchar == null)
				return;

			var euler = foundchar.transform.eulerAngles;
			// The direction is added to the yaw in degrees, so -5 turns the character 5 degrees
			// the other way.
			euler.y += direction;
			foundchar.transform.eulerAngles = euler;

		}

		public void ShowTraitOptions(int traitIndex)
		{
			if (TraitSelectionDialog.isActiveAndEnabled)
				TraitSelectionDialog.Close();

			GameObject foundchar = GetCharacter();
			if (foundchar == null)
				return;
			CharacterInstanceComponent comp = foundchar.GetComponent<CharacterInstanceComponent>();
			if (comp == null)
				return;
			var traitComp = comp.Traits;
			if (traitComp != null)
			{
				// The dialog controller receives the trait component, the clicked slot and
				// OnTraitsChanged, which it calls with the new list.
				TraitSelectionDialog.SetController(new SelectTraitDialogController(traitComp, traitIndex, OnTraitsChanged, TraitDefinition.GetTraitsValidForSelection()));
				TraitSelectionDialog.Show();
			}
		}

		private void OnTraitsChanged(TraitComponent traitComp, List<TraitType> newList)
		{
			// Replaces all traits with the new list; TraitType.Unknown entries are skipped, so
			// choosing Unknown for a slot removes that trait.
			traitComp.RemoveAllTraits();
			foreach (var traitType in newList)
			{
				if (traitType != TraitType.Unknown)
					traitComp.AddTrait(traitType);
			}
		}
	}
}
