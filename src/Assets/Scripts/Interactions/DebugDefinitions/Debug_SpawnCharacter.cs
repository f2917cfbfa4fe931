/*
 * A debug action that opens a dialog of configured spawn points and spawns a character from the
 * picked one at the clicked point. RunImmediate hands the position and both arrays to
 * PickSpawnerController. PopulateDialog labels each spawner with the name at the same index and
 * tags the item with the spawner itself. MarkItemAsChosen keeps the tagged spawner, and Accept
 * spawns its premade id there with identity rotation. The actor/target overload does nothing, and
 * Test always passes.
 */
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.UI.Widgets.Dialog;
using TMPro;
using UnityEngine;

namespace Assets.Scripts.Interactions.DebugDefinitions {
    public class Debug_SpawnCharacter : ImmediateInteractionDefinition {
        public CharacterSpawnPoint[] AvailableSpawners;
        /// <summary>
        /// Read by index alongside AvailableSpawners, so entry i labels spawner i and the array
        /// needs at least as many entries.
        /// </summary>
        public string[] SpawnerNameOverrides; //these should be indexes matching pairs with the AvailableSpawners, which lets us give each hardcodedone a more careful name.

        public override void RunImmediate(InteractionData data) {
            Services.UI.ShowItemDialog((new PickSpawnerController(data.ClickedPoint, AvailableSpawners, SpawnerNameOverrides)));
        }

        public override void RunImmediate(GameObject actor, GameObject target) {
        }

        public override bool Test(GameObject actor, GameObject target) {
            return true;
        }

        class PickSpawnerController : SelectItemDialog.IController {
            //Runtime;
            Vector3 mPosition;
            CharacterSpawnPoint mChosenSpawner;
            CharacterSpawnPoint[] mAvailableSpawners;

            string[] mSpawnerNameOverrides;
            public PickSpawnerController(Vector3 pos, CharacterSpawnPoint[] spawners, string[] names) {
                mPosition = pos;
                mAvailableSpawners = spawners;
                mSpawnerNameOverrides = names;
            }
            public bool IsOptionEnabledForItem(object tag, SelectItemDialog.Option option) { return true; }
            /// <summary>
            /// The last marked item wins and replaces any earlier choice.
            /// </summary>
            public void MarkItemAsChosen(SelectItemDialog dialog, object tag) { mChosenSpawner = (CharacterSpawnPoint)tag; }

            public bool OnOptionButtonClicked(SelectItemDialog dialog, SelectItemDialog.Option option) {
                if (option == SelectItemDialog.Option.ACCEPT) {
                    // Accept with nothing marked spawns nothing.
                    if (mChosenSpawner != null) {
                        mChosenSpawner.Spawn(mChosenSpawner.GetPremadeId(), mPosition, Quaternion.identity);
                    }
                }
                return true;
            }
            public void OnSortChanged(SelectItemDialog dialog) {
            }
            public void PopulateDialog(SelectItemDialog dialog) {
                for (int i = 0; i < mAvailableSpawners.Length; ++i) {
                    // The label comes from the override array at the same index, and the spawner
                    // itself is the tag.
                    dialog.AddIconlessItem(mSpawnerNameOverrides[i], "", mAvailableSpawners[i], true);
                }
            }

            public void SetupLabels(SelectItemDialog dialog) {
                dialog.CountColumnTitleLabel.text = "";
                dialog.ItemColumnTitleLabel.text = "Type";
                dialog.Title.text = "Select Character Type";
            }
        }
    }
}
