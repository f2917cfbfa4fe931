/*
 * Records the pen this object belongs to and keeps the pen's list in step. On Start it re-adds
 * itself if the pen no longer lists it, and on destroy, except during shutdown, it removes its id
 * from the pen. The pen calls SetPen when it sets the object up.
 */
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Interactions.AssetDefinitions;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components {
    public class LivestockComponent : MonoBehaviour, IPersistable {
        [PersistedField]
        private GameObjectRef mPen;

        // Start is called before the first frame update
        void Start() {
            if (mPen != null) {
                GameObject pen = mPen.Get();
                if (pen != null) {
                    var penComponent = pen.GetComponent<LivestockPenComponent>();
                    if (!penComponent.ContainsLivestock(Utils.GetObjectId(gameObject))) {
                        Debug.Log("Live stock pen " + pen + " somehow doesn't remember having livestock " +
                            name + ". fixing");
                        penComponent.AddLivestock(gameObject);
                    }
                }
            }
        }

        public void SetPen(LivestockPenComponent pen) {
            mPen = new GameObjectRef(pen.gameObject);
        }

        void OnDestroy() {
            // Skipped during shutdown, when the pen may be going away too.
            if (!Services.IsShuttingDown && mPen != null) {
                GameObject pen = mPen.Get();
                if (pen != null) {
                    pen.GetComponent<LivestockPenComponent>().RemoveLivestock(Utils.GetObjectId(gameObject));
                }
            }
        }
    }
}
