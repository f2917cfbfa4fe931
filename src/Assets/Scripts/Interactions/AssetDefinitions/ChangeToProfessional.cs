/*
 * Promotes an apprentice to the linked professional profession after a spin animation. The current
 * profession tuning is read before the spin, and characters whose profession is not an apprentice
 * one are left unchanged. Its interaction derives from Interaction directly, so the master and
 * desired-profession fields of the parent's interaction are not used.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.Service;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class ChangeToProfessional : ChangeProfession
    {
        public class ChangeToProfessionalInteraction : Interaction
        {
            public override IEnumerator Run()
            {
                ProfessionAssetDefinition curProf = mActorProfessionComponent.CurrentProfessionTuning;
                yield return PlayAnimation(OneShotAnimState.Spin);
                if (curProf.IsApprenticeProfession)
                {
                    // The professional profession is the one the apprentice tuning links to.
                    ProfessionAssetDefinition newProf = curProf.LinkedProfession;
                    mActorProfessionComponent.RequestChangeToProfession(newProf);
                }
            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new ChangeToProfessionalInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }
    }
}
