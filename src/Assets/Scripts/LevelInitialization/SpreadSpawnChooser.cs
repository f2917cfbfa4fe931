/*
 * Places catalog objects at randomly chosen child transforms once the level initializes. Start
 * registers for the initialize-level event, and OnEvent then runs ChooseSpawns. Each catalog
 * entry, in array order, rolls against its weight and takes one unused child location. Once the
 * children run out, later entries spawn nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts;

namespace Assets.Scripts.LevelInitialization
{
    public class SpreadSpawnChooser : MonoBehaviour, IGlobalEventHandler
    {
        [Header("Weights : 0-100 for chance to spawn. Child transforms are spawn locations")]
        public CatalogDataIntPair[] CatalogWeights;

        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kInitializeLevel, this.gameObject, 0);
        }

        private void ChooseSpawns()
        {
            List<Transform> children = new List<Transform>();
            foreach (Transform child in transform)
            {
                children.Add(child);
            }

            foreach (var catalogWeight in CatalogWeights)
            {
                // random roll
                if (children.Count > 0 && UnityEngine.Random.Range(1, 101) <= catalogWeight.Value)
                {
                    // pick a random transform and use its position, rotation,
                    int indexToSpawn = UnityEngine.Random.Range(0, children.Count);
                    Transform spawnTransform = children[indexToSpawn];
                    // Removing the child means no two entries spawn at the same location.
                    children.RemoveAt(indexToSpawn);
                    catalogWeight.CatalogInfo.CreateNewObject(null, spawnTransform.position, spawnTransform.rotation, true, true);
                }
            }
        }

        public void OnEvent(GlobalEventType eventType, UnityEngine.EventSystems.BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kInitializeLevel)
            {
                ChooseSpawns();
            }
        }
    }

}
