using Assets.Scripts.Components;
using Assets.Scripts.Service.Objectives;
using Assets.Scripts.UI.Tutorial;
using Assets.Scripts.UI.Widgets.Dialog;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.UI.Widgets
{
    // Centralized management for all dialog elements in the game. This is the interface that service methods should use
    // when they need to show some kind of dialog. 
    public class DialogManager : MonoBehaviour
    {
        // Layers define the depth and what dialogs can be displayed simultaneously
        public enum Layer
        {
            /// <summary>
            /// Values are used only as dictionary keys here, so the explicit 1000 does not index
            /// anything in this class.
            /// </summary>
            Unspecified,
            Default,
            Popup,
            OverheadPopup,
            MiniTutorial,
            Exclusive = 1000
        }

        [Header("Prefabs")] 
        public SelectItemDialog SelectItemPrefab;
        public SelectItemDialog SelectIconlessItemPrefab;
        public SelectItemDialog SelectCharacterPrefab;
        public BuySellDialog BuySellPrefab;
        public ConfirmDialog ConfirmPrefab;
        public LevelUpPanel LevelUpPrefab;
        public InputDialog InputPrefab;
        public ObjectiveCompleteDialog ObjectiveCompletePrefab;
        public CharacterSpeechDialog CharacterSpeechPrefab;
        public MiniTutorialDialog MiniTutorialPrefab;
        [Header("Instance references")]
        public Transform DialogContainer;
        public BlockingDialogContainer BlockingContainer;
        public InstructionDialog InstructionPrefab;
        public InstructionDialog InstructionDialog => mInstructionDialog;

        /// <summary>
        /// Each registered dialog sits in exactly one layer list, the one for its Layer at
        /// registration, and also in mAllDialogs. Registration happens only in Start, so
        /// registering the same dialog twice would list it twice.
        /// </summary>
        private readonly Dictionary<Layer, List<IDialog>> mDialogLayers = new Dictionary<Layer, List<IDialog>>();
        private readonly List<IDialog> mAllDialogs = new List<IDialog>();

        private SelectItemDialog mSelectItemDialog;
        private SelectItemDialog mSelectIconlessItemDialog;
        private SelectItemDialog mSelectCharactersDialog;
        private BuySellDialog mBuySellDialog;
        private ConfirmDialog mConfirmDialog;
        private LevelUpPanel mLevelUpDialog;
        private InputDialog mInputDialog;
        private InstructionDialog mInstructionDialog;
        private ObjectiveCompleteDialog mObjectiveCompleteDialog;
        private CharacterSpeechDialog mCharSpeechDialog;
        private MiniTutorialDialog mMiniTutorialDialog;

        private void Start()
        {
            // These three take the dialog component from the instance or its children, so their
            // prefabs may wrap the dialog in a parent object.
            mSelectItemDialog = Instantiate(SelectItemPrefab, DialogContainer).GetComponentInChildren<SelectItemDialog>();
            RegisterAndCloseDialog(mSelectItemDialog);

            mSelectIconlessItemDialog = Instantiate(SelectIconlessItemPrefab, DialogContainer);
            RegisterAndCloseDialog(mSelectIconlessItemDialog);

            mSelectCharactersDialog = Instantiate(SelectCharacterPrefab, DialogContainer);
            RegisterAndCloseDialog(mSelectCharactersDialog);

            mBuySellDialog = Instantiate(BuySellPrefab, DialogContainer);
            RegisterAndCloseDialog(mBuySellDialog);

            mConfirmDialog = Instantiate(ConfirmPrefab, DialogContainer).GetComponentInChildren<ConfirmDialog>();
            RegisterAndCloseDialog(mConfirmDialog);

            mInputDialog = Instantiate(InputPrefab, DialogContainer);
            RegisterAndCloseDialog(mInputDialog);

            mLevelUpDialog = Instantiate(LevelUpPrefab, DialogContainer).GetComponentInChildren<LevelUpPanel>();
            RegisterAndCloseDialog(mLevelUpDialog);

            mObjectiveCompleteDialog = Instantiate(ObjectiveCompletePrefab, DialogContainer);
            RegisterAndCloseDialog(mObjectiveCompleteDialog);

            mInstructionDialog = Instantiate(InstructionPrefab, DialogContainer);
            RegisterAndCloseDialog(mInstructionDialog);

            mCharSpeechDialog = Instantiate(CharacterSpeechPrefab, DialogContainer);
            RegisterAndCloseDialog(mCharSpeechDialog);

            // The mini tutorial alone starts under the blocking container, while the others start
            // under DialogContainer.
            mMiniTutorialDialog = Instantiate(MiniTutorialPrefab, BlockingContainer.transform);
            RegisterAndCloseDialog(mMiniTutorialDialog);
        }

        private void RegisterAndCloseDialog(IDialog dialog)
        {
            Layer layer = dialog.Layer;
            if (!mDialogLayers.ContainsKey(layer))
            {
                // The per-layer list is created the first time a layer is seen, so layers with no
                // dialogs never get an entry.
                mDialogLayers[layer] = new List<IDialog>(4);
            }

            mDialogLayers[layer].Add(dialog);
            mAllDialogs.Add(dialog);

            // Closing at registration makes every dialog start hidden, whatever active state its
            // prefab was saved with.
            dialog.Close();
        }

        // Show the item dialog, with the specified controller
        public void ShowItemDialog<T>(SelectItemDialog.IController controller) where T : SelectItemDialog
        {
            // Find returns the first registered dialog that is a T, subclasses included. With T =
            // SelectItemDialog it is always mSelectItemDialog, the first one registered in Start.
            // If no dialog matches, dialog is null and the next line throws.
            T dialog = mAllDialogs.Find(x => x is T) as T;
            // Closing the whole layer first, the target included, keeps at most one of that
            // layer's dialogs visible.
            CloseAllDialogsInLayer(dialog.Layer);
            dialog.SetController(controller);
            dialog.Show();
        }

        // Show the item dialog, with the specified controller
        public void ShowItemDialog(SelectItemDialog.IController controller)
        {
            CloseAllDialogsInLayer(mSelectItemDialog.Layer);
            mSelectItemDialog.SetController(controller);
            mSelectItemDialog.Show();
        }

        // Show the wide item dialog, with the specified controller
        public void ShowWideItemDialog(SelectItemDialog.IController controller)
        {
            CloseAllDialogsInLayer(mSelectIconlessItemDialog.Layer);
            mSelectIconlessItemDialog.SetController(controller);
            mSelectIconlessItemDialog.Show();
        }

        // Show the item dialog, with the specified controller
        public void ShowCharacterDialog(SelectItemDialog.IController controller)
        {
            CloseAllDialogsInLayer(mSelectIconlessItemDialog.Layer);
            mSelectCharactersDialog.SetController(controller);
            mSelectCharactersDialog.Show();
        }

        // Show the Buy / Sell dialog, with the specified controllers
        public void ShowBuySellDialog(SelectItemDialog.IController buyController, SelectItemDialog.IController sellController)
        {
            CloseAllDialogsInLayer(mBuySellDialog.Layer);
            mBuySellDialog.SetControllers(buyController, sellController);
            mBuySellDialog.Show();
        }

        // Show the confirmation dialog wtih some text, and call the callbacks
        public bool ShowConfirmDialog(ConfirmDialog.IController controller, bool isUIBlocking = false)
        {
            // First, see if an existing dialog is showing - if so, ask it if it'll
            // give up by telling it that ESC was pressed. If somehow that doesn't work,
            // don't show the new dialog.
            if (mConfirmDialog.isActiveAndEnabled && !mConfirmDialog.OnEsc())
            {
                return false;
            }

            mConfirmDialog.SetController(controller);
            // Make sure that the dialog is a child of the desired layer (which just needs to
            // be after the camera in heirarchy)
            mConfirmDialog.transform.SetParent(isUIBlocking ? BlockingContainer.transform : DialogContainer);
            mConfirmDialog.SetUIBlocking(isUIBlocking);
            mConfirmDialog.Show();
            return true;
        }

        // Show the input dialog with some cues texts, and optionally default input, along with the callbacks
        public bool ShowInputDialog(InputDialog.InputController controller, bool isUIBlocking = false)
        {
            // First, see if an existing dialog is showing - if so, ask it if it'll
            // give up by telling it that ESC was pressed. If somehow that doesn't work,
            // don't show the new dialog.
            if (mInputDialog.isActiveAndEnabled && !mInputDialog.OnEsc())
            {
                return false;
            }

            mInputDialog.SetController(controller);
            // Make sure that the dialog is a child of the desired layer (which just needs to
            // be after the camera in heirarchy)
            mInputDialog.transform.SetParent(isUIBlocking ? BlockingContainer.transform : DialogContainer);
            mInputDialog.SetUIBlocking(isUIBlocking);
            mInputDialog.Show();
            return true;
        }

        // Show the level up dialog
        public void ShowLevelUpDialog(CharacterDescriptionComponent character)
        {
            // First, see if an existing dialog is showing - if so, ask it if it'll
            // give up by telling it that ESC was pressed. If somehow that doesn't work,
            // don't show the new dialog.
            if (mLevelUpDialog.isActiveAndEnabled && !mLevelUpDialog.OnEsc())
            {
                return;
            }

            // A null character shows nothing, but an already open level-up dialog has still been
            // sent ESC above.
            if (character != null)
            {
                // The level-up dialog always goes to the blocking container, with no caller
                // choice.
                mLevelUpDialog.transform.SetParent(BlockingContainer.transform);
                mLevelUpDialog.SetCharacter(character);
                mLevelUpDialog.Show();
            }
        }

        public bool ShowCharacterSpeechDialog(CharacterSpeechDialog.IController controller)
        {
            // First, see if an existing dialog is showing - if so, ask it if it'll
            // give up by telling it that ESC was pressed. If somehow that doesn't work,
            // don't show the new dialog.
            if (mCharSpeechDialog.isActiveAndEnabled && !mCharSpeechDialog.OnEsc())
            {
                return false;
            }

            // Here the controller decides whether the dialog blocks, not a parameter.
            bool isUIBlocking = controller.IsUIBlocking;
            mCharSpeechDialog.SetController(controller);
            // Make sure that the dialog is a child of the desired layer (which just needs to
            // be after the camera in heirarchy)
            mCharSpeechDialog.transform.SetParent(isUIBlocking ? BlockingContainer.transform : DialogContainer);
            mCharSpeechDialog.SetUIBlocking(isUIBlocking);
            mCharSpeechDialog.Show();
            return true;
        }

        private void CloseAllDialogsInLayer(Layer layer)
        {
            // A layer with no registered dialogs has no entry, so this is a no-op for it.
            if (mDialogLayers.ContainsKey(layer))
            {
                foreach (IDialog dialog in mDialogLayers[layer])
                {
                    dialog.Close();
                }
            }
        }

        // Show the animated objective complete text
        public void ShowObjectiveCompleteDialog(ObjectiveTracker controller)
        {
            // This skips layer closing and the ESC check, so it can run over whatever else is
            // showing.
            mObjectiveCompleteDialog.AnimateInForObjective(controller);
        }

        public bool ShowTutorialDialog(MiniTutorial controller, bool force = false)
        {
            // Without force, an already visible tutorial is kept and the call reports false.
            if (mMiniTutorialDialog.isActiveAndEnabled && !force)
            {
                return false;
            }

            // With force, the current tutorial is closed along with its layer and reshown with the
            // new controller.
            CloseAllDialogsInLayer(mMiniTutorialDialog.Layer);
            mMiniTutorialDialog.SetController(controller);
            mMiniTutorialDialog.Show();

            return true;
        }
    }
}
