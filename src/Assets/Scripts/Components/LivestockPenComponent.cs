/*
 * Keeps up to MaxLivestock animals through persisted references and fits each one with a
 * rectangular leash matching the pen, the pen's faction, and a teleport back when it has wandered
 * far. After a level load it drops references whose objects are gone and sets up the rest again.
 * Destroying the pen outside shutdown destroys its animals as well, and each animal adds itself or
 * removes itself by id.
 */
using System.Collections.Generic;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components {
    public class LivestockPenComponent : MonoBehaviour, IPersistable, ILevelLoadedListener {
        public int MaxLivestock = 4;

        public float Width = 1;
        public float Length = 1;

        public SlotComponent.SlotName[] SpawnPoints;

        [PersistedField]
        private List<GameObjectRef> mLivestock = new List<GameObjectRef>();

        // This is currently set via the prefab until we implement a way to edit preplaced gameobjects
        public Vector3 PenCenter;

        public void OnLevelLoaded() {
            ValidateLivestock();
        }

        private void OnDestroy() {
            // Outside shutdown, the pen's animals are destroyed with it.
            if (!Services.IsShuttingDown) {
                foreach (GameObjectRef livestock in mLivestock) {
                    GameObject livestockObj = livestock.Get();
                    if (livestockObj != null) {
                        Utils.DestroyObjectSafe(livestockObj);
                    }
                }
            }
        }

        /// <summary>
        /// AddLivestock does not check this limit itself, so the cap applies only where callers
        /// check here first.
        /// </summary>
        public bool CanAddLivestock() {
            return mLivestock.Count < MaxLivestock;
        }

        private void ValidateLivestock() {
            // Iterates a copy so dead references can be removed from the real list during the
            // loop.
            var livestockCopy = new List<GameObjectRef>(mLivestock);
            foreach (GameObjectRef livestockRef in livestockCopy) {
                GameObject livestock = livestockRef.Get();
                if (livestock == null) {
                    Debug.Log("Livestock ref " + livestockRef.RefId + " doesn't exist anymore. removing livestock");
                    mLivestock.Remove(livestockRef);
                }
                else {
                    SetupLivestock(livestock);
                }
            }
        }

        private void SetupLivestock(GameObject livestock) {
            var livestockComp = livestock.GetComponent<LivestockComponent>();
            if (livestockComp != null) {
                livestockComp.SetPen(this);
            }

            LeashComponent leash = Utils.GetOrAddComponent<LeashComponent>(livestock);
            leash.IsCircle = false;
            leash.HalfWidth = Width / 2;
            leash.HalfLength = Length / 2;
            // PenCenter is in the pen's local space and is converted to world space. The full
            // euler angles are passed, but the leash only uses their yaw.
            Vector3 penCenter = transform.localToWorldMatrix.MultiplyPoint(PenCenter);
            leash.SetLeash(penCenter, transform.eulerAngles);

            // Grab faction off of the pen
            FactionComponent faction = Utils.GetOrAddComponent<FactionComponent>(livestock);
            faction.SetFaction(Utils.GetFaction(gameObject));

            // Example: with Width 3, an animal more than 6 units from the centre is teleported
            // back. The distance is based on Width only, even along the length.
            if (Vector3.Distance(livestock.transform.position, penCenter) > Width * 2) {
                Debug.Log("Teleporting " + livestock + " back to pen at " + penCenter);
                TeleportHere.QueueTeleport(livestock, penCenter);
            }
        }

        public void AddLivestock(GameObject livestock) {
            var livestockRef = new GameObjectRef(livestock);
            // If an equal reference is already stored, nothing happens, so setup does not run
            // again.
            if (!mLivestock.Contains(livestockRef)) {
                mLivestock.Add(livestockRef);
                SetupLivestock(livestock);
            }
        }

        public void RemoveLivestock(long id) {
            // Every reference with the given id is removed, so duplicates go too; a copy is
            // iterated for the same reason as in ValidateLivestock.
            var livestockCopy = new List<GameObjectRef>(mLivestock);
            foreach (GameObjectRef livestockRef in livestockCopy) {
                if (livestockRef.RefId == id) {
                    mLivestock.Remove(livestockRef);
                }
            }
        }

        public bool ContainsLivestock(long id) {
            foreach (GameObjectRef livestockRef in mLivestock) {
                if (livestockRef.RefId == id) {
                    return true;
                }
            }

            return false;
        }
    }
}
