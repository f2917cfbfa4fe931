/*
 * Makes an apprentice head back to its master once it has strayed too far. Test passes only when
 * the actor has a master and stands at least MinDistanceAwayBeforeStartFollowing units from it.
 * The nested interaction's Run then hands off at once to the tuned chase interaction aimed at that
 * master, keeping its own priority.
 */
using Assets.Scripts.Components;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions {
    public class ApprenticeHelpMaster : InteractionAssetDefinition {

        /// <summary>
        /// Distance in world units. Test passes at exactly this distance too, because only a
        /// strictly smaller distance fails.
        /// </summary>
        public float MinDistanceAwayBeforeStartFollowing = 20f;
        protected override Interaction CreateInteractionInstance() {
            return new ApprenticeHelpMasterInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous) {
            GameObject master = ProfessionComponent.GetMaster(actor);
            if (master == null) { return false; }

            //If the apprentice has wandered away far enough, run this interaction.
            if (Vector3.Distance(master.transform.position, actor.transform.position) < MinDistanceAwayBeforeStartFollowing) {
                return false;
            }

            return true;
        }

        class ApprenticeHelpMasterInteraction : Interaction {
            
            public override System.Collections.IEnumerator Run() {
                GameObject master = ProfessionComponent.GetMaster(Actor);
                TryPushAsContinuation(GlobalGameData.Tuning.ChaseTargetInteraction2, master, Data.Priority);
                yield break;
            }
        }
    }
}
