/*
 * Spawns a random subset of recorded catalog objects once, then destroys itself. SpawnTime picks
 * the moment: Awake, Start, level loaded, or the kInitializeLevel global event. In the editor,
 * child objects are placed by hand and captured into SpawnPoints through the context menu. At
 * runtime DoSpawn picks between MinNum and MaxNum distinct entries, but only if the save's
 * difficulty matches and a SpawnChance01 roll passes. The LevelInitialization time needs Start to
 * register for kInitializeLevel before OnEvent can ever spawn.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.LevelInitialization
{
    public class CatalogInitChooser : MonoBehaviour, ILevelLoadedListener, IGlobalEventHandler
    {
        /// <summary>
        /// A spawn happens only if any flag here overlaps the current save's difficulty flags; the
        /// default covers all three.
        /// </summary>
        [FlagsChecklist(typeof(GameDifficulty))]
        public GameDifficulty RequiredGameDifficulty = GameDifficulty.Easy | GameDifficulty.Normal | GameDifficulty.Hard;
        /// <summary>
        /// Compared against Random.value in the range 0 to 1, so 1 always rolls a spawn count and
        /// values below 1 sometimes give zero.
        /// </summary>
        public float SpawnChance01 = 1f;
        /// <summary>
        /// MinNum and MaxNum are both inclusive because DoSpawn adds 1 to MaxNum for the exclusive
        /// int Random.Range; 1 and 2 give one or two spawns.
        /// </summary>
        public int MinNum = 1;
        public int MaxNum = 2;

        public enum SpawnTimes
        {
            LevelLoaded = 0,        //OnLevelLoaded, the default time 
            Start,                  //OnStart
            LevelInitialization,    //OnLevelInitialization
            Awake = 1000,           //OnAwake
        }

        /// <summary>
        /// Each lifecycle hook below returns early unless it matches this value, so DoSpawn runs
        /// from one hook only.
        /// </summary>
        public SpawnTimes SpawnTime;

        public List<CatalogTranformData> SpawnPoints;

        #region Unity

        private void Awake()
        {
            if (SpawnTime != SpawnTimes.Awake)
            {
                return;
            }
            else
            {
                DoSpawn();
            }
        }

        private void Start()
        {
            if (SpawnTime == SpawnTimes.LevelInitialization)
            {
                // Only this mode subscribes, and OnEvent also checks the mode, so other modes
                // ignore the event.
                Services.EventsManager.AddListener(GlobalEventType.kInitializeLevel, gameObject);
            }

            if (SpawnTime != SpawnTimes.Start)
            {
                return;
            }
            else
            {
                DoSpawn();
            }
        }

        #endregion

        #region Tuning

        [ContextMenu("Save Spawn Tuning")]
        public void SaveSpawnTuning()
        {
            // The list is rebuilt from scratch each save, so entries for removed children
            // disappear.
            if (SpawnPoints != null)
            {
                SpawnPoints.Clear();
            }
            else
            {
                SpawnPoints = new List<CatalogTranformData>();
            }

            // Only direct children that have catalog info are captured, using world position and
            // euler angles; the children themselves stay in place.
            foreach (Transform gameObjectTransform in transform)
            {
                var cataloginfo = CatalogService.GetCatalogNoCache(gameObjectTransform.gameObject);
                if (cataloginfo != null)
                {
                    var transformData = new CatalogTranformData();
                    transformData.CatalogInfo = cataloginfo;
                    transformData.Position = gameObjectTransform.position;
                    //Potential problem: If rotated more than 360 degrees, we lose track of the angle 
                    transformData.Rotation = gameObjectTransform.eulerAngles;

                    SpawnPoints.Add(transformData);
                }
            }
        }

        [ContextMenu("View Spawns")]
        private void VisualizeSpawns()
        {
            if (SpawnPoints != null && SpawnPoints.Count > 0)
            {
                foreach (var spawn in SpawnPoints)
                {
                    // Previews are created as children of the chooser, so a later Save Spawn
                    // Tuning would capture them again and Destroy Spawn Preview removes them.
                    spawn.CatalogInfo.CreateNewObject(transform, spawn.Position, Quaternion.Euler(spawn.Rotation));
                }
            }
        }

        [ContextMenu("Destroy Spawn Preview")]
        private void DestroyAllChildren()
        {
            // Children are copied out first because destroying them while enumerating the
            // transform would change the collection being walked.
            List<Transform> childList = new List<Transform>();
            foreach (Transform child in transform)
                childList.Add(child); // safe

            transform.DetachChildren();

            foreach (Transform child in childList)
                DestroyImmediate(child.gameObject); // the main list can't change here

            childList = null;
        }

        #endregion

        #region ICatadelLevelLoadedListener

        public void OnLevelLoaded()
        {
            if (SpawnTime != SpawnTimes.LevelLoaded)
            {
                return;
            }
            else
            {
                DoSpawn();
            }
        }

        #endregion

        #region IGlobalEventHandler

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (SpawnTime != SpawnTimes.LevelInitialization || eventType != GlobalEventType.kInitializeLevel)
            {
                return;
            }

            DoSpawn();
        }

        #endregion

        private void DoSpawn()
        {
            // On a restore no roll happens at all, but the chooser still destroys itself at the
            // end.
            if (!Services.Persistence.IsRestore)
            {
                if ((RequiredGameDifficulty & GlobalGameData.Instance.CurrentSaveMetaData.Difficulty) != 0)
                {
                    var currentSpawnNumber = 0;
                    // Example: with chance 0.5, a roll of 0.3 gives Range(1, 3), so 1 or 2 spawns;
                    // a roll of 0.7 gives 0.
                    var maxPossibleSpawnNumber = UnityEngine.Random.value <= SpawnChance01 ? UnityEngine.Random.Range(MinNum, MaxNum+1) : 0;
                    // Entries are picked from a copy, and each pick is removed, so no point spawns
                    // twice and the saved list is untouched; fewer points than the count ends the
                    // loop early.
                    var possibleSpawns = new List<CatalogTranformData>(SpawnPoints);

                    while (currentSpawnNumber < maxPossibleSpawnNumber && possibleSpawns.Count > 0)
                    {
                        var indexSpawn = UnityEngine.Random.Range(0, possibleSpawns.Count);
                        var spawn = possibleSpawns[indexSpawn];
                        possibleSpawns.RemoveAt(indexSpawn);
                        // The object is spawned with no parent at the recorded world position and
                        // rotation.
                        spawn.CatalogInfo.CreateNewObject(null, spawn.Position, Quaternion.Euler(spawn.Rotation), true, true);
                        currentSpawnNumber++;
                    }
                }
            }

           // The chooser is destroyed whether or not anything spawned, so each instance spawns at
           // most once.
           Utils.DestroyObjectSafe(this.gameObject);
        }
    }
}
