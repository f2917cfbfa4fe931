/*
 * After a level finishes loading, spawns every unused premade character of Faction in a grid in
 * front of this object. Start registers for kPostLevelLoadComplete, and OnEvent spawns the
 * characters whatever event type it receives. An editor-only context menu runs a coroutine that
 * waits for the thumbnail service queue to empty. It then writes a scaled portrait PNG for each
 * player-controllable character, one per real-time second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using UnityEngine;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace Assets.Scripts.HelperClasses
{
    public class PredefinedCharactersSpawner : MonoBehaviour, IGlobalEventHandler
    {
        public FactionManager.FactionType Faction;
        public int Width = 100;
        public int Step = 2;
        public int Limit = 300;
        /// <summary>
        /// Edge length in pixels of the square portraits that SaveThumbs writes.
        /// </summary>
        public int kCacheThumbSize = 256;

        /// <summary>
        /// Non-null while a save is running, which blocks a second run from starting.
        /// </summary>
        private Coroutine mThumbnailSaveCoroutine;

        private void Awake()
        {
            Debug.Log("Character thumbnail taker disabling rendering moods");
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            IEnumerable<int> idsToSpawn = Services.CharacterManager.GetAllUnusedPremadeIds(Faction);
            if (idsToSpawn != null)
            {
                int x = 0;
                int z = 0;
                int count = 0;
                foreach (int id in idsToSpawn)
                {
                    count++;
                    // count is incremented before this check, so at most Limit characters are
                    // spawned.
                    if (count > Limit)
                    {
                        Debug.Log("Limit reached");
                        return;
                    }
                    Vector3 pos = new Vector3(x, 0, z);
                    Services.CharacterManager.SpawnPlayerCharacter(id, transform.position + pos, transform.rotation);

                    x += Step;
                    // The grid wraps once x passes Width: with Width 100 and Step 2, columns run 0
                    // to 100, so each row holds 51 characters before z moves forward 2.
                    if (x > Width)
                    {
                        x = 0;
                        z += Step;
                    }
                }
            }
        }

        private void Start()
        {
            Services.EventsManager.AddListener(GlobalEventType.kPostLevelLoadComplete, this.gameObject, 0);
        }

        [ContextMenu("Save Out Thumbnails")]
        private void SaveOutAllThumbnails()
        {
            // Also refuses when there is no character manager or a save is already running, even
            // though the message names only the editor case.
            if (!Application.isEditor || Services.CharacterManager == null || mThumbnailSaveCoroutine != null)
            {
                Debug.Log("Cannot save out thumbnails unless game is running in editor");
                return;
            }

            mThumbnailSaveCoroutine = StartCoroutine(SaveThumbs());
        }

        private IEnumerator SaveThumbs()
        {
            while (Services.ThumbnailService.QueueSize > 0)
            {
                Debug.Log("Waiting for Thumbnail service queue to finish");
                // Uses real-time waits so that game time scale does not affect the polling.
                yield return new WaitForSecondsRealtime(1.0f);
            }

            List<CharacterDescriptionComponent> cds = Services.CharacterManager.GetPlayerControllableCharacterDescriptions();


            foreach (CharacterDescriptionComponent cd in cds)
            {
                // Each portrait is resampled to a kCacheThumbSize square before it is written.
                Texture2D shrunk = ImageUtils.ScaleTexture(cd.GetThumbTexture(ThumbnailService.ThumbnailType.Portrait), kCacheThumbSize, kCacheThumbSize);

                Debug.Log("Saving thumbnail thumb_" + cd.PremadeId.ToString());
                ImageUtils.WriteImageToFile(shrunk, "Assets/Resources/Thumbnails/thumb_" + cd.PremadeId.ToString() + ".png");

                yield return new WaitForSecondsRealtime(1.0f);
            }

            // Cleared so that the context menu can start another run.
            mThumbnailSaveCoroutine = null;
        }
    }

}
