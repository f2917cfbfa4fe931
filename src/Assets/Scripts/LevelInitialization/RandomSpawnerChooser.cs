using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts;

namespace Assets.Scripts.LevelInitialization
{
    /// <summary>
    /// Runs at level load to spawn a random subset of its listed spawners and destroy the rest
    /// along with itself. Awake first removes everything when the save's difficulty is not one of
    /// the required flags. Chosen entries either get TrySpawn on their ISpawner or are activated,
    /// after which every ILevelLoadedListener under them is notified.
    /// </summary>
    public class RandomSpawnerChooser : MonoBehaviour, ILevelLoadedListener
    {
        public interface ISpawner
        {
            void TrySpawn();

            void OnDrawGizmosSelected();
        }

        public GameObject[] Spawners;

        [FlagsChecklist(typeof(GameDifficulty))]
        public GameDifficulty RequiredGameDifficulty = (GameDifficulty.Easy | GameDifficulty.Normal | GameDifficulty.Hard);

        public float SpawnChance01 = 1f;

        public bool CallTrySpawnOnChildren = true;

        public int MinNum = 1;

        public int MaxNum = 2;

        private void Awake()
        {
            // Bitwise flags: a non-empty overlap between the required set and the save's
            // difficulty keeps this chooser.
            if ((RequiredGameDifficulty & GlobalGameData.Instance.CurrentSaveMetaData.Difficulty) != GameDifficulty.None)
            {
                return;
            }

            for (int i = 0; i < Spawners.Length; i++)
            {
                Utils.DestroyImmediateSafe(Spawners[i]);
            }
            Utils.DestroyImmediateSafe(gameObject);
        }

        public void OnLevelLoaded()
        {
            int num = 0;
            // One roll decides whether anything spawns. With SpawnChance01 at 0.5 and a roll of
            // 0.7, num2 is 0 and every spawner is destroyed below.
            bool flag = UnityEngine.Random.value <= SpawnChance01;
            int num2 = (!flag) ? 0 : UnityEngine.Random.Range(MinNum, MaxNum + 1);
            Debug.Log(base.name + " choose to spawn " + num2);
            List<GameObject> list = new List<GameObject>(Spawners);
            // Picks without replacement. Null entries are removed but not counted, and the loop
            // stops early when the list runs out.
            while (num < num2 && list.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, list.Count);
                GameObject gameObject = list[index];
                list.RemoveAt(index);
                if (gameObject != null)
                {
                    ISpawner component = gameObject.GetComponent<ISpawner>();
                    if (component != null && CallTrySpawnOnChildren)
                    {
                        component.TrySpawn();
                    }
                    else
                    {
                        gameObject.SetActive(true);
                        // The search includes the object itself and its children, so each listener
                        // there gets OnLevelLoaded now.
                        ILevelLoadedListener[] componentsInChildren = gameObject.GetComponentsInChildren<ILevelLoadedListener>();
                        foreach (ILevelLoadedListener levelLoadedListener in componentsInChildren)
                        {
                            levelLoadedListener.OnLevelLoaded();
                        }
                    }
                    num++;
                }
            }
            foreach (GameObject item in list)
            {
                Utils.DestroyObjectSafe(item);
            }
            // The loop's local is out of scope here, so this destroys the chooser's own object.
            Utils.DestroyObjectSafe(gameObject);
        }

        public void OnDrawGizmosSelected()
        {
            for (int i = 0; i < Spawners.Length; i++)
            {
                if (!(Spawners[i] == null))
                {
                    ISpawner component = Spawners[i].GetComponent<ISpawner>();
                    if (component != null)
                    {
                        component.OnDrawGizmosSelected();
                    }
                }
            }
        }
    }
}
