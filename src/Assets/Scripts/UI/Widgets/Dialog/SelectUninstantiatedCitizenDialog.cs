using System.Collections.Generic;
using TMPro;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.UI.Widgets.Dialog
{
  /// <summary>
  /// Select character dialog controller that allows a player to bring back a character
  /// from a previous level who has been stored to their world data.
  /// These characters are not instantiated in the world, even after selecting them,
  /// so they spawn in as characters of the local town instead of as characters in the adventure.
  /// </summary>
  public class SelectUninstantiatedCitizenDialog : SelectCharacterDialogController
  {
    private string mDialogTitle;
    private string mAcceptButtonText;
    private int mGoldCost;

    /// <summary>
    /// We can only select one character to bring forward per attempt.
    /// </summary>
    public override int NumSelectable
    {
      get { return 1; }
    }

    /// <summary>
    /// Creates a new select uninstantiated citizen dialog.
    /// </summary>
    /// <param name="title">Sets the title of the dialog.</param>
    /// <param name="acceptText">Sets the text of the accept button on the dialog.</param>
    /// <param name="goldCost">Sets the amount of gold it costs to use the dialog's accept button.</param>
    public SelectUninstantiatedCitizenDialog(string title, string acceptText, int goldCost)
    {
      mDialogTitle = title;
      mAcceptButtonText = acceptText;
      mGoldCost = goldCost;
    }

    /// <summary>
    /// Sets up the title and accept button text.
    /// </summary>
    public override void SetupLabels(SelectItemDialog dialog)
    {
      base.SetupLabels(dialog);

      dialog.Title.text = mDialogTitle;
      dialog.AcceptButtonData.ButtonText.text = mAcceptButtonText;
    }

    /// <summary>
    /// Allows the player to choose the option only if they can afford the cost
    /// of the dialog feature.
    /// </summary>
    /// <param name="tag">The data tag on the item.</param>
    /// <param name="option">The option being checked.</param>
    /// <returns>False if the player cannot afford the cost. True otherwise.</returns>
    public override bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
    {
      if (Services.InventoryManager.GetCount(InventoryItemType.GOLD) < mGoldCost)
        return false;

      return true;
    }

    /// <inheritdoc />
    public override bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
    {
      // Try to spend the gold cost only when accepting.
      if ((option == SelectItemDialog.Option.ACCEPT) &&
        Services.InventoryManager.RemoveItemType(InventoryItemType.GOLD, mGoldCost))
      {
        foreach (System.Guid charId in mChosen)
        {
          CharacterDescriptionComponent charData = GlobalGameData.Instance.CharactersData.GetCharacterDescription(charId);

          // Ask the town to spawn the citizen as one of its own directly; it will persist
          // across adventures.
          Services.Town.ForceSpawnTownMember(charData.SimpleDescription.PremadeId);
        }
        GlobalGameData.Instance.PlayUISound(GlobalGameData.Tuning.ShopSuccessSound);
      }

      return true;
    }

    /// <summary>
    /// Every character returned by GetAllCharacters is valid.
    /// </summary>
    /// <param name="charaData">Data about the character being checked for validity.</param>
    /// <returns>Always INCLUDED_NOT_SELECTED.</returns>
    public override CitizenValidity GetCitizenValidity(CharacterDescriptionComponent charaData)
    {
      // All checks are performed inside GetAllCharacters instead of here.
      return CitizenValidity.INCLUDED_NOT_SELECTED;
    }

    /// <summary>
    /// A version of GetAllCharacters() that only returns characters from the stored persistence --
    /// that is, ones that weren't last instantiated in the current level, are neither dead
    /// nor deserted, and are on the player's faction.
    /// </summary>
    public override IEnumerable<CharacterDescriptionComponent> GetAllCharacters()
    {
      string levelName = Services.Persistence.LevelName;
      CharacterDescription.SimpleCharacterDescription.CharacterFlags ignoreFlags =
        CharacterDescription.SimpleCharacterDescription.CharacterFlags.DEAD |
        CharacterDescription.SimpleCharacterDescription.CharacterFlags.DESERTED;

      List<CharacterDescriptionComponent> characters = new List<CharacterDescriptionComponent>();
      foreach (CharacterDescriptionComponent charData in GlobalGameData.Instance.CharactersData.GetAllCharacters())
      {
        // If the character was last instantiated in the current level, don't add them because they're already in the world.
        if (levelName.Equals(charData.LastInstantiatedInLevelName))
          continue;

        // If the character has changed to be on another faction, do not add them.
        if (charData.Faction != Services.Factions.PlayerFactionType)
          continue;

        // Only add characters that are neither dead nor deserted.
        if (!charData.SimpleDescription.HasAnyFlag(ignoreFlags))
        {
          characters.Add(charData);
        }
      }

      return characters;
    }
  }
}
