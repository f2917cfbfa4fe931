using Assets.Scripts.Components.Combat;
using Assets.Scripts.Components.Character;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Service.Persistence;
using UnityEngine;

namespace Assets.Scripts.Components.Postures
{
    [PersistedClass]
    public class DyingOnGroundPosture : SimpleIdlePosture, IPreventAggroPosture
    {
        MotiveIntensityPair mHealthMotiveData = null;

        public override bool AllowSocials => false;

        public DyingOnGroundPosture(PostureAssetDefinition tuning, GameObject actor) : base(tuning, actor, false)
        {
        }

        protected override void OnEnter()
        {
            base.OnEnter();

            mHealthMotiveData = null;
        }

        public override void PeriodicUpdate(PeriodicUpdateData updateData)
        {
            base.PeriodicUpdate(updateData);

            GameObject actorRef = mActorRef.Get();

            //NOTE: Buffs SHOULD be applied to the health motive before the actor hits a posture. If this isn't true.. we should refacotr this code
            // to do the getdata in AfterEnter()
            if (mHealthMotiveData == null)
            {
                MotiveComponent motiveComp = actorRef.GetComponent<MotiveComponent>();
                mHealthMotiveData = motiveComp.GetMotiveData(Motive.HEALTH);
            }

            if (mHealthMotiveData.Value <= 0)
            {
                DecayWithBuffsMotiveDefinition healthTuning = mHealthMotiveData.Tuning as DecayWithBuffsMotiveDefinition;
                healthTuning.ApplyMotiveDistress(actorRef);
            }
        }
    }
}
