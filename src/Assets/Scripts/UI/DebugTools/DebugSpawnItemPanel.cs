/*
 * A debug panel that creates catalog items either as loot in the world or directly in the town
 * inventory. Start lists every catalog whose default parent type is not NEVER_IN_WORLD, keyed by
 * the last asset-path segment, and fills the dropdown in the same order, so DropDown.value indexes
 * mAllCatalogsNames. Both actions read the count from the text field and do nothing if it is not
 * an integer.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.DebugTools
{
    public class DebugSpawnItemPanel : MonoBehaviour
    {
        public Dropdown DropDown;
        public InputField NumberDesiredInput;
        public Button AddToInventoryButton;

        private List<string> mAllCatalogsNames;
        private string mPrefix;

        void Start()
        {
            List<CatalogInfo> allCatalogItems = ResourceDB.GetAllTuning<CatalogInfo>();
            mAllCatalogsNames = new List<string>();
            foreach (CatalogInfo itemCatalog in allCatalogItems)
            {
                if (itemCatalog.DefaultParentType != Assets.Scripts.Service.Persistence.PersistableParentType.NEVER_IN_WORLD)
                {
                    string assetPath = itemCatalog.AssetPath;
                    int lastSlashPos = assetPath.LastIndexOf('/');
                    // Keeps the text after the last '/', e.g. "Tuning/Catalog/GoldBar" gives
                    // "GoldBar".
                    string simpleName = assetPath.Substring(lastSlashPos + 1);

                    mSimpleNameToDataMapping.Add(simpleName, itemCatalog);
                    mAllCatalogsNames.Add(simpleName);
                }
            }

            DropDown.ClearOptions();
            DropDown.AddOptions(mAllCatalogsNames);

            // Runs the change handler once by hand so the inventory button's state matches the
            // first selection before the user touches the dropdown.
            OnDropDownValueChanged(0);

            // Starts the count field at 1, so either button works without typing a count first.
            NumberDesiredInput.text = 1.ToString();
        }

        public void OnSelectSpawnInWorld()
        {
            int numSpawn = 0;
            if (int.TryParse(NumberDesiredInput.text, out numSpawn))
            {
                string newItemName = mAllCatalogsNames[DropDown.value];
                Vector3 placementPosition;

                // Searches within 100 units of the point the camera looks at; if no routable spot
                // is found, nothing is spawned.
                if (TerrainService.GetClosestRoutablePosition(Services.UI.CameraMovementScript.CurrentCameraLookAtPos, 100f, out placementPosition) == false)
                {
                    Debug.LogWarning("Cannot spawn where camera currently us. Please move camera");
                    return;
                }
                
                // Passes a one-entry dictionary with the chosen catalog and count, together with
                // the found position and 10f.
                LootComponent.SpawnLoot(
                    new Dictionary<CatalogInfo, int> { { mSimpleNameToDataMapping[newItemName], numSpawn } },
                    placementPosition, 10f);
                Debug.Log("Spawning: x" + numSpawn + " " + newItemName + " in world location " + placementPosition);
            }
        }

        public void OnSelectAddToInventory()
        {
            int numSpawn = 0;
            if (int.TryParse(NumberDesiredInput.text, out numSpawn))
            {
                string newItemName = mAllCatalogsNames[DropDown.value];

                Services.InventoryManager.AddItem(mSimpleNameToDataMapping[newItemName], numSpawn);

                Debug.Log("Adding to inventory: x" + numSpawn + " " + newItemName);
            }
        }

        public void OnDropDownValueChanged(int val) 
        {
            // The val argument is ignored and the selection is read from DropDown.value instead.
            string newItemName = mAllCatalogsNames[DropDown.value];
            // Makes the inventory button non-interactable for catalogs that cannot go into
            // inventory, so OnSelectAddToInventory is reachable only for inventory items.
            AddToInventoryButton.interactable = mSimpleNameToDataMapping[newItemName].IsInventoryItem;
        }

        private Dictionary<string, CatalogInfo> mSimpleNameToDataMapping = new Dictionary<string, CatalogInfo>();
    }
}
