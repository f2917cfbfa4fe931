/*
 * Controls one variable character part, such as an eye texture. It keeps an index into the part's
 * ValidValues, shows the matching localized name, and tells the owning widget to reapply parts
 * through UpdateCharacterParts. The index changes through wrapping arrow buttons, a random pick,
 * matching an existing description, or this panel acting as controller of the owner's
 * CustomizationSelectionDialog, where options appear as color swatches or cropped textures.
 * SetData must run first, since it sets the owner and the part data. ValidValues, Names and Colors
 * or Textures are read in parallel by index.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using static Assets.Scripts.Components.CharacterDescription.CharacterCustomizationTuning;

namespace Assets.Scripts.UI.Widgets.CharacterCustomizer
{
	public class PartSelectionPanel : MonoBehaviour, SelectItemDialog.IController
	{
		public TextMeshProUGUI PartDescriptionLabel;
		public TextMeshProUGUI SelectedPartLabel;
		public Sprite DefaultDialogIcon;
		public LocalizedString DialogTitle;
		public LocalizedString DialogColumnTitle;

		/// <summary>
		/// Crop rectangles passed along with part textures in the options dialog; eye and mouth
		/// textures each use their own, and other parts use DefaultRect.
		/// </summary>
		public Rect EyeTextureRect = new Rect(0.78f, 1.24f, 0.15f, 0.15f);
		public Rect MouthTextureRect = new Rect(0.6f, 0.07f, 0.3f, 0.3f);
		public Rect DefaultRect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);

		private CharacterCustomizerWidget mOwner;
		private SimpleCharacterDescription.VariablePartType mPartType;
		private int mChosenIndex;

		private PartUIData mPartUIData;

		public void SetData(CharacterCustomizerWidget owner, LocalizedString partName, PartUIData partData)
		{
			mOwner = owner;
			mPartType = partData.Part;
			mPartUIData = partData;
			PartDescriptionLabel.text = Localization.LocalizeString(partName);
			// Every panel starts at the first valid value until a description match, a random pick
			// or the user changes it.
			mChosenIndex = 0;
		}

		public void ChooseRandomValid()
		{
			// The integer form of Random.Range excludes its upper bound, so the result runs from 0
			// to Count - 1. The owner is not told here; RandomizeParts applies all panels
			// afterwards.
			mChosenIndex = Random.Range(0, mPartUIData.ValidValues.Count);
			SelectedPartLabel.text = Localization.LocalizeString(mPartUIData.Names[mChosenIndex]);
		}

		public void ChangeToMatchDesc(SimpleCharacterDescription desc)
		{
			// If no valid value equals the description's value, the index and label stay as they
			// were.
			var newValue = desc.GetPartData(mPartType);

			for (int i = 0; i < mPartUIData.ValidValues.Count; i++)
			{
				if (mPartUIData.ValidValues[i].Equals(newValue))
				{
					mChosenIndex = i;
					SelectedPartLabel.text = Localization.LocalizeString(mPartUIData.Names[mChosenIndex]);
					return;
				}
			}
		}

		public string GetChosenValue()
		{
			return mPartUIData.ValidValues[mChosenIndex];
		}

		public void DecrementChoice()
		{
			// Wraps downward: with 5 valid values, index 0 becomes 4.
			mChosenIndex--;
			if (mChosenIndex < 0)
				mChosenIndex = mPartUIData.ValidValues.Count - 1;
			
			SelectedPartLabel.text = Localization.LocalizeString(mPartUIData.Names[mChosenIndex]);
			mOwner.UpdateCharacterParts();
		}

		public void IncrementChoice()
		{
			// Wraps upward: with 5 valid values, index 4 becomes 0.
			mChosenIndex++;
			if (mChosenIndex >= mPartUIData.ValidValues.Count)
				mChosenIndex = 0;
			
			SelectedPartLabel.text = Localization.LocalizeString(mPartUIData.Names[mChosenIndex]);
			mOwner.UpdateCharacterParts();
		}

		public void OnShowOptionsDialog()
		{
			if (mOwner.CustomizationSelectionDialog.isActiveAndEnabled)
				mOwner.CustomizationSelectionDialog.Close();

			// The shared dialog is closed and then given this panel as controller, so it lists
			// this part's options.
			mOwner.CustomizationSelectionDialog.SetController(this);
			mOwner.CustomizationSelectionDialog.Show();
		}

		// SelectItemDialog.IController members:
		public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
		{
			var selectedValue = tag as string;
			// The row tag holds the part's value string, so the index is found again by string
			// equality with ValidValues.
			mChosenIndex = mPartUIData.ValidValues.FindIndex(0, mPartUIData.ValidValues.Count, x => x == selectedValue);
			SelectedPartLabel.text = Localization.LocalizeString(mPartUIData.Names[mChosenIndex]);
			mOwner.UpdateCharacterParts();
		}

		public void PopulateDialog(SelectItemDialog dialog)
		{
			// Colors take precedence over textures when both exist; if a part has neither, the
			// dialog gets no rows.
			var hasColors = mPartUIData.Colors != null;
			var hasTextures = mPartUIData.Textures != null && mPartUIData.Textures.Count > 0;
			var posRect = DefaultRect;

			if (mPartType == SimpleCharacterDescription.VariablePartType.MOUTH_TEXTURE)
				posRect = MouthTextureRect;
			else if (mPartType == SimpleCharacterDescription.VariablePartType.EYE_TEXTURE)
				posRect = EyeTextureRect;
			
			for (int i = 0; i < mPartUIData.ValidValues.Count; i++)
			{
				if (hasColors)
				{
					dialog.AddItem(DefaultDialogIcon, mPartUIData.Colors[i], Localization.LocalizeString(mPartUIData.Names[i]), string.Empty, string.Empty, mPartUIData.ValidValues[i], ItemDialogRow.InteractionType.Interactable);
				}
				else if (hasTextures)
				{
					dialog.AddItem(mPartUIData.Textures[i], posRect, Localization.LocalizeString(mPartUIData.Names[i]), string.Empty, string.Empty, mPartUIData.ValidValues[i], ItemDialogRow.InteractionType.Interactable);
				}
			}
		}

		public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
		{
			// This panel accepts every option click and enables every option; choosing a row alone
			// changes the part.
			return true;
		}

		public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
		{
			return true;
		}

		public void SetupLabels(SelectItemDialog dialog)
		{
			// The title is filled from the already localized label text, so it names this panel's
			// part.
			dialog.Title.text = Localization.LocalizeString(DialogTitle, PartDescriptionLabel.text);
			dialog.ItemColumnTitleLabel.text = Localization.LocalizeString(DialogColumnTitle);
			dialog.AutoAcceptOnSelect = true;
		}

		public void OnSortChanged(SelectItemDialog dialog)
		{
		}
	}
}
