/*
 * Plays a character's death and cleans up after it. The character is marked dead, taken out of
 * combat and the minimap, and its death animation plays. Relationship buffs go to the characters
 * it knew, game over or a died event fires, a poof effect spawns at an offset local to the body,
 * and after a short delay player-controllable characters leave a named, owned tombstone. Saving is
 * disabled at the start and re-enabled only after the animation wait and relationship pass, so no
 * save is requested while the death is partly applied. The position and rotation are read before
 * the actor is destroyed, because the tombstone is placed with them after the delay.
 */
using System.Collections;
using Assets.Scripts.Animation;
using Assets.Scripts.Components;
using Assets.Scripts.Components.CharacterDescription;
using Assets.Scripts.Components.Relationships;
using Assets.Scripts.Service;
using UnityEngine;
using UnityEngine.Localization;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Catalog;
using static Assets.Scripts.Components.Relationships.RelationshipTuning;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Service.Events;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.UI.Widgets.MiniMap;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.Interactions.AssetDefinitions
{
    public class Die : BasicDeath
    {
        /// <summary>
        /// Seconds waited with WaitForSeconds between spawning the poof effect and creating the
        /// tombstone.
        /// </summary>
        public float WaitTimeBeforeTomestoneSpawn = 0.5f;

        public LocalizedString PlayerCharacterDeathMessage;
        public LocalizedString GameOverDeathMessage;
            
        public BuffAssetDefinition DeathOfFriendBuff;
        public BuffAssetDefinition DeathOfBestFriendBuff;
        public BuffAssetDefinition DeathOfEnemyBuff;
        
        /// <summary>
        /// Used only for player-controllable characters, whose tombstone gets the character's full
        /// name and ownership.
        /// </summary>
        public CatalogInfo TombstoneCatalog;

        public GameObject DeathPoofEffect;
        /// <summary>
        /// Both offsets are relative to the character. The position goes through the local-to-world
        /// matrix and the rotation is composed with the character's rotation.
        /// </summary>
        public Vector3 EffectPositionOffset;
        public Vector3 EffectRotationOffset;

        protected override Interaction CreateInteractionInstance()
        {
            return new DieInteraction();
        }

        public override bool Test(GameObject actor, GameObject target, bool isAutonomous)
        {
            return true;
        }

        private class DieInteraction : BasicDeathInteraction
        {
            public override IEnumerator Run()
            {
                long doerId = Utils.GetObjectId(Actor);
                CharacterDescriptionComponent actorDescription = mActorCharacterInstance.Description;
                
                bool isMainCharacter = actorDescription.IsMainCharacter();
                bool isPlayerControllableCharacter = Services.CharacterManager.IsPlayerControllableCharacter(doerId);

                if (isMainCharacter)
                {
                    Services.UI.RequestCameraZoomToTarget(Actor);
                }

                // Paired with RequestEnableSave further down. If Run stops before reaching it,
                // saving stays disabled.
                Services.Persistence.RequestDisableSave();
                
                // While a level is completing, the DEAD flag is not set, although the rest of the
                // death sequence still runs.
                if (!Services.Objectives.IsCompletingLevel)
                {
                    actorDescription.SimpleDescription.Flags |= CharacterDescription.SimpleCharacterDescription.CharacterFlags.DEAD;
                }

                Die definition = Definition as Die;
                
                if (isPlayerControllableCharacter)
                {
                    string townMessage = Localization.LocalizeString(definition.PlayerCharacterDeathMessage, Actor);
                    Services.Town.AddMessage(new TownManager.TownMessage(townMessage, doerId, TownManager.TownMessage.MessageType.Death), true);
                }

                // Localized while the actor still exists. It is used only by the main-character
                // game-over call.
                string deathMessage = Localization.LocalizeString(definition.GameOverDeathMessage, Actor);
                
                MiniMapObject mapObject = Actor.GetComponent<MiniMapObject>();
                // The minimap marker is disabled rather than removed, since the whole object is
                // destroyed at the end.
                if (mapObject != null)
                {
                    mapObject.enabled = false;
                }
                    
                Services.Combat.RemoveFromCombat(Actor);

                mAnimator.SetBool("IsDead", true);
                // Setting IsDead starts the dying animation, and Run resumes only when the
                // POSTURE_EXIT_DYING_ON_GROUND animation event fires.
                yield return WaitForAnimCallback(AnimationEventId.POSTURE_EXIT_DYING_ON_GROUND);

                // Apply relationship buffs to members of our relationship tree.
                RelationshipComponent relComp = mActorCharacterInstance.Relationships;
                if (relComp != null)
                {
                    // Characters that can no longer be found are skipped. Relationship types not
                    // listed in the switch, such as plain acquaintances, get no buff.
                    foreach (Relationship rel in relComp.GetRelationships())
                    {
                        GameObject otherObject = Services.CharacterManager.GetCharacter(rel.CharacterB);
                        if (otherObject == null)
                        {
                            continue;
                        }
                        
                        BuffComponent otherBuffComp = otherObject.GetComponent<BuffComponent>();
                        switch (rel.RelType)
                        {
                            case RelationshipType.Best_Friend:
                                // Best friends get their own buff, while good friends and friends
                                // share DeathOfFriendBuff, and adversaries and mortal enemies
                                // share DeathOfEnemyBuff.
                                otherBuffComp.AddBuff(definition.DeathOfBestFriendBuff);
                                break;
                            case RelationshipType.Good_Friend:
                            case RelationshipType.Friend:
                                otherBuffComp.AddBuff(definition.DeathOfFriendBuff);
                                break;
                            case RelationshipType.Adversary:
                            case RelationshipType.Mortal_Enemy:
                                otherBuffComp.AddBuff(definition.DeathOfEnemyBuff);
                                break;
                        }
                    }
                }

                // Capture pre-delete position and rotation.
                Vector3 actorPos = Actor.transform.position;
                Quaternion actorRotation = Actor.transform.rotation;
                
                // The main character triggers game over. Every other character raises a
                // kCharacterDied event carrying the actor and keyed by its instance ID.
                if (isMainCharacter)
                {
                    Services.UI.TriggerGameOver(deathMessage, "main character died");
                }
                else
                {
                    Services.EventsManager.TriggerEvent(GlobalEventType.kCharacterDied, new GameObjectEventData(Actor), Actor.GetInstanceID());
                }
                
                // Equipment is unequipped before the actor is destroyed.
                actorDescription.GetComponent<EquipmentHolderComponent>().UnequipAll();
                Services.Persistence.RequestEnableSave();
                
                // Make sure effect position and rotation are updated and local to the character.
                Matrix4x4 localToWorldMat = Actor.transform.localToWorldMatrix;
                // Example: an unrotated, unscaled character at (5,0,5) with an offset of (0,1,0)
                // gets the effect at (5,1,5). Rotating the character swings the offset with it.
                Vector3 effectPositionOffsetLocal = localToWorldMat.MultiplyPoint(definition.EffectPositionOffset);
                Quaternion effectPositionRotationLocal = actorRotation * Quaternion.Euler(definition.EffectRotationOffset);
                
                GameObject effectObject = GameObject.Instantiate(definition.DeathPoofEffect,
                    effectPositionOffsetLocal, effectPositionRotationLocal);
                // The component destroys the effect when its particles complete, so nothing else
                // has to clean it up.
                effectObject.AddComponent<ParticleDestroyOnComplete>();

                yield return new WaitForSeconds(definition.WaitTimeBeforeTomestoneSpawn);

                if (isPlayerControllableCharacter)
                {
                    // Uses the position and rotation captured before the delay, so the tombstone
                    // sits where the body was.
                    GameObject tombstoneObject = definition.TombstoneCatalog.CreateNewObject(null, actorPos, actorRotation);
                    tombstoneObject.GetComponent<NameComponent>().SetPersistedName(actorDescription.FullName);
                    tombstoneObject.GetComponent<OwnableObjectComponent>().ForceSetOwnerNoSideEffects(actorDescription.GuidId);
                }
                
                // Destruction is the last step, after every read of Actor and its components.
                Utils.DestroyObjectSafe(Actor);
            }
        }
    }
}
