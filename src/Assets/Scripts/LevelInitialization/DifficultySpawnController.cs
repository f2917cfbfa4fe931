/*
 * Destroys its game object in Awake when the current save's difficulty shares no flag with
 * RequiredGameDifficulty; for example, a Hard-only object in a Normal game is removed.
 */
using Assets.Scripts.Service;
using UnityEngine;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;

namespace Assets.Scripts.LevelInitialization
{
    public class DifficultySpawnController : MonoBehaviour
    {
        [FlagsChecklist(typeof(GameDifficulty))]
        public GameDifficulty RequiredGameDifficulty = GameDifficulty.Easy | GameDifficulty.Normal | GameDifficulty.Hard;

        private void Awake()
        {
            if ((RequiredGameDifficulty & GlobalGameData.Instance.CurrentSaveMetaData.Difficulty) == 0)
            {
                Utils.DestroyObjectSafe(this.gameObject);
            }
        }
    }
}
