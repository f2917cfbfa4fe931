/*
 * Runs a scripted camera sequence. Up to ten persisted camera slots can be saved and restored.
 * StartCameraLerp plays a camera path with the UI hidden and manual camera control turned off.
 * StopCameraLerp gives control back, starts a zoom that Update applies each frame, and requests
 * the fastest game speed. It also starts two self-rescheduling alarm chains: one activates
 * HourlyActivatedObjects one at a time with shrinking gaps, and the other spawns from
 * CharacterSpawners in order.
 */
using System;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Catalog;
using Assets.Scripts.LevelInitialization;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI;
using DeltaDNA;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace Assets.Scripts.HelperClasses
{
    public class MovieHelper : MonoBehaviour, IPersistable
    {
        [PersistedField]
        private CameraMovement.CameraSaveData[] mSavedCameraPositions = new CameraMovement.CameraSaveData[10];
        public CameraMovement CameraMovementScript;
        public CPC_CameraPath CameraPath;

        public GameObject[] HourlyActivatedObjects;

        public CharacterSpawnPoint[] CharacterSpawners;

        public float ZoomPerSecond = 1f;
        public float TimeBeforeFirstActivation = 3.0f;
        public float TimeBetweenActivations = 1.5f;
        public float DecreaseInActivationTime = 0.05f;
        public float TimeBetweenCharacterSpawns = 4.0f;

        /// <summary>
        /// These cursors advance by one on each alarm and are never reset here, so each chain walks
        /// its array only once.
        /// </summary>
        private int mCurrentHourIndex;
        private int mCurrentCharacterSpawnIndex;

        private bool mStartedZoomOut;

        private void OnAlarm()
        {
            GameObject toActivate = HourlyActivatedObjects[mCurrentHourIndex];
            // A null entry is skipped but still uses up its turn in the sequence.
            if (toActivate != null)
            {
                toActivate.SetActive(true);

                // Each ILevelLoadedListener on the newly activated object has OnLevelLoaded called
                // right after activation.
                ILevelLoadedListener[] listeners = toActivate.GetComponents<ILevelLoadedListener>();
                foreach (ILevelLoadedListener listener in listeners)
                {
                    listener.OnLevelLoaded();
                }
            }

            mCurrentHourIndex++;

            // The next alarm is scheduled only while entries remain. The field itself is reduced
            // each time: with 3.0, 1.5 and 0.05, activations land at 3s, then 1.45s and 1.40s
            // apart, and so on.
            if (mCurrentHourIndex < HourlyActivatedObjects.Length)
            {
                TimeBetweenActivations -= DecreaseInActivationTime;
                Services.AlarmService.AddAlarm(gameObject, "Movie Helper Hourly", TimeBetweenActivations, OnAlarm);
            }
        }

        private void OnCharacterSpawnAlarm()
        {
            CharacterSpawnPoint toActivate = CharacterSpawners[mCurrentCharacterSpawnIndex];
            if (toActivate != null)
            {
                toActivate.SpawnAndDestroySelf();
            }

            mCurrentCharacterSpawnIndex++;
            // The spawn interval stays constant, unlike the hourly chain.
            if (mCurrentCharacterSpawnIndex < CharacterSpawners.Length)
            {
                Services.AlarmService.AddAlarm(gameObject, "Movie Helper characterSpawn", TimeBetweenCharacterSpawns, OnCharacterSpawnAlarm);
            }
        }

        private void Update()
        {
            if (mStartedZoomOut)
            {
                // Once StopCameraLerp sets the flag, ChangeZoom runs every frame; nothing in this
                // class clears the flag again.
                CameraMovementScript.ChangeZoom(ZoomPerSecond);
            }
        }

        public void SaveCameraPos(int index)
        {
            // Indexes outside 0–9 are ignored without any message.
            if (index < 0 || index >= mSavedCameraPositions.Length)
            {
                return;
            }

            mSavedCameraPositions[index] = CameraMovementScript.GetSaveData();
        }
        public void SetCameraPos(int index)
        {
            if (index < 0 || index >= mSavedCameraPositions.Length)
            {
                return;
            }

            CameraMovement.CameraSaveData saveData = mSavedCameraPositions[index];
            // Restoring an empty slot does nothing, and the UI stays visible.
            if (saveData == null)
            {
                return;
            }

            CameraMovementScript.Load(saveData);

            Services.UI.SetUIVisible(false);
        }

        public void StartCameraLerp()
        {
            CameraPath.PlayPath(CameraPath.playOnAwakeTime);
            Services.UI.SetUIVisible(false);
            // The manual camera script stays off while the path moves the camera, until
            // StopCameraLerp turns it back on.
            CameraMovementScript.enabled = false;
        }

        public void StopCameraLerp()
        {
            // Start is called directly to reinitialize the camera script before it is re-enabled.
            CameraMovementScript.Start();
            CameraMovementScript.enabled = true;
            mStartedZoomOut = true;
            // The hourly chain first fires after TimeBeforeFirstActivation, while the spawn chain
            // first fires after TimeBetweenCharacterSpawns.
            Services.AlarmService.AddAlarm(gameObject, "Movie Helper Hourly", TimeBeforeFirstActivation, OnAlarm);
            Services.AlarmService.AddAlarm(gameObject, "Movie Helper characterSpawn", TimeBetweenCharacterSpawns, OnCharacterSpawnAlarm);

            Services.DateTime.RequestGameSpeed(DateTimeService.GameSpeed.Fastest);
        }
    }
}
