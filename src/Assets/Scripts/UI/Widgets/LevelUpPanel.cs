/*
 * Shows a character's level-up summary: stat rows with gains, a talent tree for the current
 * profession, and a close button. SetCharacter records the base stat values first and then calls
 * ApplyLevelUps. Update then shows each stat's current value beside the recorded one. Show and
 * Close register and unregister the panel with the blocking dialog container and the Esc stack.
 * Talent tree widgets are made once per profession and reused.
 */
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Components.Professions.Talents;
using Assets.Scripts.Components.Stats;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using Assets.Scripts.UI.Widgets.Talents;
using ModelShark;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;


namespace Assets.Scripts.UI.Widgets
{
  public class LevelUpPanel :
    MonoBehaviour,
    IDialog,
    IEscStackElement
  {
    public TextMeshProUGUI CharacterNameText;
    public LocalizedString LevelUpSummaryRight;
    public LocalizedString StatLevelUpFormula;
    public TextMeshProUGUI LevelUpSummaryTextRight;
    /// <summary>
    /// StatRows is indexed in parallel with StatDisplayOrder, so it needs at least as many entries.
    /// </summary>
    public TextMeshProUGUI[] StatRows;
    public StatType[] StatDisplayOrder;
    public Image CharacterThumbnail;
    public AudioClip ShowSoundClip;
    public Transform TalentTreeContainer;
    public Button CloseButton;
    private StatisticComponent mStatComp;
    private int[] mInitialvalues;
    /// <summary>
    /// Cache of instantiated talent trees, one per profession type. They live under
    /// TalentTreeContainer for the panel's lifetime.
    /// </summary>
    private Dictionary<ProfessionType, TalentTreeWidget> mTalentTrees = new();
    private TalentTreeWidget mCurrentDisplayedTree;
    private bool mDidIncreaseLevel;

    public DialogManager.Layer Layer => DialogManager.Layer.Exclusive;

    private void Start()
    {
      CloseButton.onClick.AddListener(OnAccept);
      for (int index = 0; index < StatDisplayOrder.Length; ++index)
      {
        // The tooltip sits on each row's parent, and a row without one is skipped.
        TooltipTrigger component = StatRows[index].transform.parent.GetComponent<TooltipTrigger>();
        if (component != null)
        {
          StatType type = StatDisplayOrder[index];
          StatUIInfo statUiInfo = GlobalGameData.Tuning.GetStatUIInfo(type);
          if (statUiInfo != null)
          {
            component.SetText("TitleText", statUiInfo.GetLocalizedName());
            component.SetText("BodyText", statUiInfo.GetLocalizedDescription());
          }
        }
      }
    }

    public void SetCharacter(CharacterDescriptionComponent character)
    {
      CharacterThumbnail.sprite = character.GetThumbnail(ThumbnailService.ThumbnailType.FullBody);
      CharacterNameText.text = character.FullName;
      var professionComponent = character.GetComponent<ProfessionComponent>();
      ProfessionAssetDefinition currentProfTuning = professionComponent.CurrentProfessionTuning;
      int aspiredLevel = professionComponent.AspiredLevel;
      LevelUpSummaryTextRight.text = Localization.LocalizeString(LevelUpSummaryRight, aspiredLevel, (object) professionComponent.gameObject);

      // Base values must be read before ApplyLevelUps, or the gains it produces would not appear
      // as differences in Update.
      mStatComp = character.GetComponent<StatisticComponent>();
      mInitialvalues = new int[StatDisplayOrder.Length];
      for (int index = 0; index < StatDisplayOrder.Length; ++index)
      {
        StatType type = StatDisplayOrder[index];
        int baseStatValue = (int) mStatComp.GetBaseStatValue(type);
        mInitialvalues[index] = baseStatValue;
      }

      // The result decides later whether Show plays the jingle.
      mDidIncreaseLevel = professionComponent.ApplyLevelUps();

      // The previous character's tree is hidden before the current profession's tree is chosen.
      if (mCurrentDisplayedTree != null)
      {
        mCurrentDisplayedTree.gameObject.SetActive(false);
        mCurrentDisplayedTree = null;
      }
      if (currentProfTuning != null && currentProfTuning.TalentTree != null)
      {
        if (!mTalentTrees.TryGetValue(currentProfTuning.ProfType, out mCurrentDisplayedTree))
        {
          var profTalentTree = Instantiate(currentProfTuning.TalentTree, TalentTreeContainer);
          var component = profTalentTree.GetComponent<TalentTreeWidget>();
          mTalentTrees[currentProfTuning.ProfType] = component;
          mCurrentDisplayedTree = component;
        }
        if (mCurrentDisplayedTree != null)
        {
          mCurrentDisplayedTree.gameObject.SetActive(true);
          mCurrentDisplayedTree.SetDisplayedProfComp(professionComponent);
        }
      }
    }

    /// <summary>
    /// Needs SetCharacter to have run, since it reads mStatComp and mInitialvalues every frame. It
    /// compares the full current value against the recorded base value.
    /// </summary>
    private void Update()
    {
      for (int index = 0; index < StatDisplayOrder.Length; ++index)
      {
        StatType type = StatDisplayOrder[index];
        int num1 = (int) mStatComp.GetStatValue(type);
        int num2 = num1 - mInitialvalues[index];
        // Example: recorded 10 and now 12 gives formula arguments 10, 2, 12. With no gain, only
        // the current number is shown.
        if (num2 > 0)
          StatRows[index].text = Localization.LocalizeString(StatLevelUpFormula, mInitialvalues[index], num2, num1);
        else
          StatRows[index].text = num1.ToString();
      }
    }

    private void OnAccept() => Close();

    /// <summary>
    /// The flag is reset so a later Show without a new level-up stays silent.
    /// </summary>
    public void Close()
    {
      if (Services.UI != null)
        Services.UI.BlockingContainer.RemoveDialog(this);
      gameObject.SetActive(false);
      if (mCurrentDisplayedTree != null)
      {
        mCurrentDisplayedTree.gameObject.SetActive(false);
        mCurrentDisplayedTree = null;
      }
      mDidIncreaseLevel = false;
      UIService.RemoveFromEscStack((IEscStackElement) this);
    }

    public void Show()
    {
      if (Services.UI != null)
        Services.UI.BlockingContainer.AddDialog(this);
      UIService.PushEscStack((IEscStackElement) this);
      gameObject.SetActive(true);
      if (mCurrentDisplayedTree != null)
        mCurrentDisplayedTree.UpdateAllVisuals();
      if (mDidIncreaseLevel)
        GlobalGameData.Instance.PlayUIJingle(ShowSoundClip);
    }

    /// <summary>
    /// Returns true after closing.
    /// </summary>
    public bool OnEsc()
    {
      Close();
      return true;
    }
  }
}
