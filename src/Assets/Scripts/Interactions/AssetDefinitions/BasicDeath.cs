/*
 * Runs a character's death: it hands out combat experience, lays the body down, spawns an effect
 * and loot, waits, then announces the death and destroys the object. Experience is granted first,
 * while the loot component can still be read. After that the steps run in a fixed order: posture,
 * effect, leaving combat, loot, the wait on the floor, the global event, and destruction. The
 * event is raised before Actor is destroyed, so listeners still receive a live object. The asset
 * fields set the effect, where it appears and how long the corpse stays.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.Postures;
using Assets.Scripts.Components.Professions;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using Assets.Scripts.UI.Widgets.MiniMap;
using UnityEngine;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    /// <summary>
    /// Asset definition for the death interaction. Its Test always returns true, so any actor and
    /// target pair may run it.
    /// </summary>
    public class BasicDeath : InteractionAssetDefinition
    {
        protected class BasicDeathInteraction : Interaction
        {
            public override void Setup(InteractionAssetDefinition definition, InteractionData data)
            {
                base.Setup(definition, data);
                // Death cannot be cancelled once set up, so the actor is always removed at the end
                // of Run.
                IsCancellable = false;
            }

            public override IEnumerator Run()
            {
                LootComponent lootComponent = Actor.GetComponent<LootComponent>();
                long actorId = Utils.GetObjectId(Actor);

                // Grant xp to combat situation members first (since experience component will be destroyed after Death Fade)
                if (lootComponent != null && lootComponent.ExperienceGains != null)
                {
                    // Looks up the combat situation the dying actor belongs to. Its members are
                    // the candidates for experience.
                    int combatSituation = Services.Combat.GetCombatSituation(Actor);
                    IEnumerable<GameObjectRef> combatMembers = Services.Combat.GetCombatSituationMembers(combatSituation);

                    if (combatMembers != null)
                    {
                        List<ProfessionComponent> combatants = new List<ProfessionComponent>();
                        foreach (GameObjectRef memberRef in combatMembers)
                        {
                            // Only members that are not FRIENDLY to the dead actor qualify.
                            // Members whose object no longer resolves are skipped.
                            FactionManager.FactionReaction reaction = Services.Factions.GetFactionReaction(memberRef.RefId, actorId);
                            GameObject memberGo = memberRef.Get();
                            if (reaction != FactionManager.FactionReaction.FRIENDLY && memberGo != null)
                            {
                                ProfessionComponent memberProff = memberGo.GetComponent<CharacterInstanceComponent>().Profession;
                                // Only professions able to fight are counted, so other members of
                                // the fight get nothing.
                                if (memberProff.CanPerformActivity(ProfessionActivity.Fight))
                                {
                                    combatants.Add(memberProff);
                                }
                            }
                        }

                        if (combatants.Count > 0)
                        {
                            // Each combatant receives the whole rounded amount; it is not split
                            // between them. Mathf.RoundToInt rounds halves to even, so a gain of
                            // 12.5 gives 12 and 13.5 gives 14.
                            int xpGain = Mathf.RoundToInt(lootComponent.GetExperienceGain(ProfessionType.None));
                            foreach (ProfessionComponent combatant in combatants)
                            {
                                combatant.GainExperience(xpGain);
                            }
                        }
                    }
                }

                BasicDeath def = Definition as BasicDeath;

                MiniMapObject miniMapObj = Actor.GetComponent<MiniMapObject>();
                if (miniMapObj != null)
                { // corpses shouldn't be visible
                    miniMapObj.enabled = false;
                }


                PostureComponent postureComp = Actor.GetComponent<PostureComponent>();
                PostureAssetDefinition posture = postureComp.GetDefForPosture(PostureType.DYING_ON_GROUND);
                // The dying posture is skipped when it has no tuning or is already active, for
                // example after a knockout. In that case there is no wait for the enter animation.
                if (posture != null && postureComp.CurrentPostureType != PostureType.DYING_ON_GROUND)
                {
                    SimpleIdlePosture newPosture = new SimpleIdlePosture(posture, Actor);
                    postureComp.SetPosture(newPosture);
                    yield return WaitForAnimCallback(AnimationEventId.POSTURE_ENTER_DYING_ON_GROUND);
                }

                if (def.DeathEffect != null)
                {
                    // EffectPosOffset is in the actor's local space. The local-to-world matrix
                    // applies the actor's position, rotation and scale, so an offset of (0,1,0) on
                    // an unrotated, unscaled actor at (5,0,5) gives (5,1,5).
                    Vector3 effectPos = Actor.transform.localToWorldMatrix.MultiplyPoint(def.EffectPosOffset);
                    // ParticleDestroyOnComplete is attached to the spawned effect so it removes
                    // itself when it finishes.
                    Utils.GetOrAddComponent<ParticleDestroyOnComplete>(
                        Object.Instantiate(def.DeathEffect,
                        effectPos,
                        Actor.transform.rotation
                        ));
                }


                Services.Combat.RemoveFromCombat(Actor);

                if (lootComponent != null)
                {
                    // Loot drops at the corpse's position before the lie-on-floor wait, so it is
                    // available while the body remains.
                    lootComponent.RollAndInstantiateLoot(Actor.transform.position, 1f);
                }

                // Keeps the corpse in place for LieOnFloorMinutes before the death is announced.
                yield return DoLoop(def.LieOnFloorMinutes, ExitReason.SUCCESS);


                Services.EventsManager.TriggerEvent(GlobalEventType.kCharacterDied, new GameObjectEventData(Actor), Actor.GetInstanceID());

                // Destruction comes last, after the event, because the event data refers to Actor.
                Utils.DestroyObjectSafe(Actor);

            }
        }

        protected override Interaction CreateInteractionInstance()
        {
            return new BasicDeathInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        /// <summary>
        /// How long the corpse stays down, passed to DoLoop in minutes.
        /// </summary>
        public int LieOnFloorMinutes;
        public GameObject DeathEffect;
        /// <summary>
        /// Effect offset in the actor's local space; see the matrix transform in Run.
        /// </summary>
        public Vector3 EffectPosOffset;
    }
}
