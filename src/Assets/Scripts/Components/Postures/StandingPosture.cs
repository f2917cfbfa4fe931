using Assets.Scripts.Interactions;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    // The default posture every character returns to (PostureComponent.PopPosture).
    [PersistedClass]
    public class StandingPosture : Posture
    {
        public StandingPosture(PostureAssetDefinition tuning, GameObject actor) : base(tuning, actor)
        {
        }

        // Already standing, there is nothing to transition through.
        public override Interaction GetTransitionToStanding()
        {
            return null;
        }

        protected override void OnEnter()
        {
            ;
        }

        protected override void OnExit()
        {
            ;
        }

        public override bool StillValidAtStart() { return true; }
    }
}
