/*
 * Lets a character drink a potion: a shared animation plays, a random roll picks the success or
 * failure buff and animation, and the potion object is removed. On success a dialog lets the
 * player pick a trait. The picker reports the chosen trait through a callback into the
 * interaction, whose loop then opens a replace-trait dialog exactly once.
 * SelectKnownTraitDialogController lists every trait valid for selection, disables those the actor
 * cannot take, and calls back only when a trait was chosen, accept was pressed and the actor still
 * exists.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using UnityEngine;
using UnityEngine.Localization;
using Random = UnityEngine.Random;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class DrinkWitchPotion : InteractionAssetDefinition, IInventoryInteraction
    {
        public OneShotAnimState SuccessAnim;
        public OneShotAnimState FailureAnim;
        /// <summary>
        /// Played before the roll, whatever the outcome.
        /// </summary>
        public OneShotAnimState AlwaysPlayedAnim;
        
        public BuffIntPair SuccessBuff;
        public BuffIntPair FailureBuff;
        /// <summary>
        /// Compared with Random.value using &lt;=, so 0.5 succeeds about half the time and 1 always
        /// succeeds.
        /// </summary>
        public float ChanceSuccess01 = 0.5f;
        
        protected override Interaction CreateInteractionInstance()
        {
            return new DrinkWitchPotionInteraction();   
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        public InteractionTestResult InventoryTest(GameObject actor, CatalogInfo catalog)
        {
            // Any actor may use this from an inventory, whatever the catalog item.
            return InteractionTestResult.sGenericTrue;
        }

        protected class DrinkWitchPotionInteraction : Interaction
        {
            /// <summary>
            /// Unknown means the trait picker has not reported a choice yet, and OnLoop waits while
            /// it holds.
            /// </summary>
            private TraitType mDesiredNewTrait = TraitType.Unknown;
            /// <summary>
            /// Makes sure the replace-trait dialog opens only once, even though OnLoop runs every
            /// tick.
            /// </summary>
            private bool mShowingDialog = false;
            
            public override IEnumerator Run()
            {
                DrinkWitchPotion def = (DrinkWitchPotion)Definition;
                
                yield return PlayAnimation(def.AlwaysPlayedAnim);

                bool isSuccess = Random.value <= def.ChanceSuccess01;
                // Only one of the two buff pairs is applied, chosen by the same roll that later
                // picks the animation.
                mActorBuffComponent.AddBuffWithChance(isSuccess ? def.SuccessBuff : def.FailureBuff);

                // The potion reference is kept before unlinking, so it can still be destroyed
                // after the target link and posture are dropped.
                GameObject potionObj = Target;
                UnlinkTarget();
                Actor.GetComponent<PostureComponent>().PopPosture();
                Utils.DestroyObjectSafe(potionObj);
                
                yield return PlayAnimation(isSuccess ? def.SuccessAnim : def.FailureAnim);

                // A failed drink ends here with GENERIC_FAILURE, after its animation, and no trait
                // dialog is shown.
                if (!isSuccess)
                {
                    AddExitReason(ExitReason.GENERIC_FAILURE);
                    yield break;
                }

                // The dialog calls OnCallback on accept, which only stores the trait. Acting on it
                // is left to OnLoop.
                Services.UI.ShowWideItemDialog(new SelectKnownTraitDialogController(Actor, OnCallback));

                // OnLoop polls each tick for the stored trait.
                yield return DoLoop(-1, ExitReason.DEFAULT, OnLoop);
            }
            
            private void OnLoop(float elapsedTime)
            {
                // Once a trait has been stored, the replace-trait dialog is opened on the next
                // tick.
                if (mDesiredNewTrait != TraitType.Unknown && !mShowingDialog)
                {
                    mShowingDialog = true;
                    // open the select trait instead so people can use this.
                    Services.UI.ShowWideItemDialog(new Social_CopyCatTrait.ReplaceTraitDialogController(Actor, mDesiredNewTrait, null, 0f));
                }
            }

            private void OnCallback(GameObject actor, TraitType desiredNewTrait)
            {
                mDesiredNewTrait = desiredNewTrait;
            }
        }
        
        public  class SelectKnownTraitDialogController : SelectItemDialog.IController
        {
            /// <summary>
            /// Held as a reference rather than the object itself. Get can return null, and both
            /// methods that use it check for that.
            /// </summary>
            private Service.Persistence.GameObjectRef mActorRef;
            private TraitType mChosenTrait = TraitType.Unknown;
            private OnSelectedTrait mCallback;

            public SelectKnownTraitDialogController(GameObject actor, OnSelectedTrait callback)
            {
                mActorRef = new Service.Persistence.GameObjectRef(actor);
                mCallback = callback;
            }
            
            public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option)
            {
                return true;
            }

            public void MarkItemAsChosen(SelectItemDialog dialog, object tag)
            {
                // The tag is the TraitType that PopulateDialog attached to each row.
                mChosenTrait = (TraitType) tag;
            }

            public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option)
            {
                // Only ACCEPT with a chosen trait and a live actor fires the callback. Every
                // option returns true.
                if (option == SelectItemDialog.Option.ACCEPT)
                {
                    GameObject actor = mActorRef.Get();
                    
                    if (mChosenTrait != TraitType.Unknown && actor != null)
                    {
                        mCallback(actor, mChosenTrait);
                    }
                }

                return true;
            }

            public void OnSortChanged(SelectItemDialog dialog)
            {
            }

            /// <summary>
            /// Rows come from every trait valid for selection. Traits the actor cannot add are
            /// still listed but disabled, and nothing is listed if the actor is gone.
            /// </summary>
            public void PopulateDialog(SelectItemDialog dialog)
            {
                GameObject actor = mActorRef.Get();
                if (actor == null)
                {
                    return;
                }
                
                TraitComponent actorTraitComp = actor.GetComponent<CharacterInstanceComponent>().Traits;
                
                IEnumerable<TraitDefinition> allTraitDefinitions = TraitDefinition.GetTraitsValidForSelection();
                foreach (TraitDefinition traitDef in allTraitDefinitions)
                {
                    bool canAddTrait = actorTraitComp.CanAddTrait(traitDef.Trait);
                    
                    dialog.AddItem(
                                   icon: traitDef.Icon,
                                   spriteColor: Color.white,
                                   name: Localization.LocalizeString(traitDef.Name, actor),
                                   description: Localization.LocalizeString(traitDef.Description, actor),
                                   count: null,
                                   tag: traitDef.Trait,
                                   interactionState: (canAddTrait
                                       ? ItemDialogRow.InteractionType.Interactable
                                       : ItemDialogRow.InteractionType.Disabled));
                }
            }

            /// <summary>
            /// The count column title is blanked because every row is added with a null count.
            /// </summary>
            public void SetupLabels(SelectItemDialog dialog)
            {
                dialog.CountColumnTitleLabel.text = "";
                dialog.ItemColumnTitleLabel.text = "Trait";
                dialog.Title.text = "Select New Trait";
            }

            /// <summary>
            /// Signature of the callback fired on accept with the chosen trait.
            /// </summary>
            public delegate void OnSelectedTrait(GameObject actor, TraitType trait);
        }
    }
}
