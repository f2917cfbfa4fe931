/*
 * Ties a character's in-world GameObject to its CharacterDescriptionComponent, whose GameObject
 * carries the abilities, profession, stats, equipment, traits and relationships that the
 * properties here look up. Start pulls data from the description, applies body-part textures and
 * colours, and registers the character with the character manager, either here or earlier through
 * OnFirstTimeInstancedInLevel. It then tells the description's ICharacterInstanceListener
 * components that the instance started, and OnDestroy undoes these steps. While the component is
 * enabled, the autonomy scheduler calls PeriodicUpdate, which turns elapsed game ticks into hours
 * and passes them to the motive, profession, relationship, buff, posture and objective components.
 * It also keeps one owned object id per ownership type and releases those items when the character
 * is destroyed.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Components.Character;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using static Assets.Scripts.Service.AutonomySchedulerService;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.AI;

namespace Assets.Scripts.Components
{
    /// <summary>
    /// Component type for all Game Objects that represent an instance of a character inside the game world
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(AutonomyComponent))]
    public class CharacterInstanceComponent : MonoBehaviour, IPersistable, IPeriodicallyUpdate
    {

        /// <summary>
        /// Nearby Character Periodic Update Radius
        /// </summary>
        public int PeriodicUpdateNearbyCharactersRadius = 20;

        /// <summary>
        /// Filled from the same GameObject in Awake and replaceable through
        /// SetCharacterDescription; nearly every member here dereferences it.
        /// </summary>
        [SerializeField, ReadOnly]
        private CharacterDescriptionComponent mDescription = null;
        
        /// <summary>
        /// Controls weather the character can and if the character uses aging and/or characteristics.
        /// </summary>
        [EnumNoFlags]
        public CharacterDescription.AgeSpeciesFlags AgeSpecies;

        public GameObject ThumbnailModel;

        /// <summary>
        /// Pairs a thumbnail type with the camera position and rotation to use for it.
        /// </summary>
        [Serializable]
        public class ThumbnailCameraTuning
        {
            public ThumbnailService.ThumbnailType ThumbType;
            public Vector3 CameraPosition;
            public Vector3 CameraRotation;
        }
        public List<ThumbnailCameraTuning> ThumbnailTuning = new List<ThumbnailCameraTuning>();

        private static UnityEngine.Color kDefaultColor = UnityEngine.Color.grey;

        public CharacterDescriptionComponent Description
        {
            get { return mDescription; }
        }

        /// <summary>
        /// These accessors call GetComponent on the description's GameObject on every access rather
        /// than caching, so they follow the current mDescription and need it to be set.
        /// </summary>
        public AbilitiesComponent Abilities
        {
            get { return mDescription.GetComponent<AbilitiesComponent>(); }
        }

        public ProfessionComponent Profession
        {
            get { return mDescription.GetComponent<ProfessionComponent>(); }
        }

        public StatisticComponent Stats
        {
            get { return mDescription.GetComponent<StatisticComponent>(); }
        }
        public EquipmentHolderComponent Equipment
        {
            get { return mDescription.GetComponent<EquipmentHolderComponent>(); }
        }

        public TraitComponent Traits
        {
            get { return mDescription.GetComponent<TraitComponent>(); }
        }

        public RelationshipComponent Relationships
        {
            get { return mDescription.GetComponent<RelationshipComponent>(); }
        }

        public bool IsDestroyed { get; private set; }

        private MotiveComponent mMotiveComp;
        private PostureComponent mPostureComp;
        private BuffComponent mBuffComp;
        private CharacterObjectivesComponent mObjectivesComp;

        /// <summary>
        /// Persisted so elapsed time keeps accumulating across save and load; 0 means no update has
        /// been recorded yet.
        /// </summary>
        [PersistedField] 
        private long mLastDesireUpdate = 0;

        public interface ICharacterInstanceListener
        {
            void OnInstanceStart(GameObject instance);
            void OnInstanceStop();
        }

        /// <summary>
        /// Used by Start() to determine which callback to invoke
        /// </summary>
        private bool mIsFirstTimeInstancedInLevel;

        /// <summary>
        /// Maps each ownership type to the object id of the single item held for it; created lazily
        /// by SetOwnedItem and left null until then.
        /// </summary>
        private Dictionary<OwnableObjectComponent.OwnershipType, long> mOwnedItems;
        
        private void Awake()
        {
            mDescription = GetComponent<CharacterDescriptionComponent>();
        }

        /// <summary>
        /// OnFirstTimeInstancedInLevel must run before Start for the first-time branch below to be
        /// taken; otherwise registration with the character manager happens here instead, so either
        /// path registers once.
        /// </summary>
        public void Start()
        { 
            if (mDescription == null)
            {
                Debug.LogError("Character description is not set to anything when trying to enable a character instance!");
                return;
            }
            gameObject.name = mDescription.FullName;
            mPostureComp = GetComponent<PostureComponent>();
            mMotiveComp = GetComponent<MotiveComponent>();
            mBuffComp = GetComponent<BuffComponent>();
            mObjectivesComp = GetComponent<CharacterObjectivesComponent>();

            //ensure character motives are init'd to 50% before profession has a chance to do so, since all motives are relative to other motive's values.
            mMotiveComp.EnsureInitialized();
            // Runs after motives are initialised and before visuals are applied, so the part data
            // read by ApplyPartVisuals comes from the loaded description.
            mDescription.UpdateFromLoadedData(false);
            ApplyPartVisuals();

            if (mIsFirstTimeInstancedInLevel)
            {
                Profession.OnFirstTimeInstancedInLevel(gameObject);
                var relationships = Relationships; 
                if (relationships != null)
                {
                    relationships.OnFirstTimeInstancedInLevel(gameObject);
                }
            }
            else
            {
                Services.CharacterManager.AddCharacter(this);
                TryRegisterPlayerControllable();
            }

            //Notify listeners
            foreach (var listener in mDescription.GetComponents<ICharacterInstanceListener>())
            {
                listener.OnInstanceStart(gameObject);
            }

            NameComponent nameComp = GetComponent<NameComponent>();
            if (nameComp != null)
            {
                nameComp.SetPersistedName(mDescription.FullName);
            }

            // The final name has the form FullName(objectId), e.g. an object id of 42 gives
            // "<FullName>(42)", replacing the plain name set at the top of Start.
            long objId = Utils.GetObjectId(gameObject);
            gameObject.name = mDescription.FullName + "(" + objId.ToString() + ")";
        }

        /// <summary>
        /// Writes the name into the description first so the name component and GameObject name
        /// below both read the new value.
        /// </summary>
        public void SetFullName(string newName)
        {
            mDescription.SimpleDescription.FullName = newName;
            NameComponent nameComp = GetComponent<NameComponent>();
            if (nameComp != null)
            {
                nameComp.SetPersistedName(mDescription.FullName);
            }

            long objId = Utils.GetObjectId(gameObject);
            gameObject.name = mDescription.FullName + "(" + objId.ToString() + ")";
        }

        public void OnFirstTimeInstancedInLevel()
        {
            mIsFirstTimeInstancedInLevel = true;
            Services.CharacterManager.AddCharacter(this);
            TryRegisterPlayerControllable();
        }

        /// <summary>
        /// Only characters whose faction is the player faction and who are humanoid members become
        /// player controllable; everyone else is left unchanged.
        /// </summary>
        public void TryRegisterPlayerControllable()
        {
            FactionComponent myFaction = GetComponent<FactionComponent>();
            if (myFaction != null && myFaction.Faction == Services.Factions.PlayerFactionType && myFaction.IsHumanoidMember)
            {
                Services.CharacterManager.MakePlayerControllable(this);
                // Requests the portrait before refreshing the description's thumbnails.
                mDescription.GetThumbnail(ThumbnailService.ThumbnailType.Portrait);
                Services.ThumbnailService.RefreshThumbnail(mDescription);
                var objectives = GetComponent<CharacterObjectivesComponent>();
                
                if (objectives != null)
                {
                    objectives.TryThinkOfRequests();
                }

                //apply town abilities based on traits
                var traitComponent = mDescription.GetComponent<TraitComponent>();
                if (traitComponent != null)
                {
                    bool mainChar = mDescription.IsMainCharacter();
                    // For each of the character's traits, adds that trait's town abilities,
                    // passing whether this is the main character.
                    foreach (var trait in traitComponent.GetAllTraits())
                    {
                        var traitDef = Assets.Scripts.Components.Trait.TraitDefinition.GetTraitDefinition(trait);
                        traitDef.ForceAddTownAbilities(mainChar);
                    }
                }
            }
        }

        /// <summary>
        /// Does not rename the GameObject or re-run Start's setup; only the name component is
        /// updated.
        /// </summary>
        public void SetCharacterDescription(CharacterDescriptionComponent description)
        {
            mDescription = description;
            NameComponent nameComp = GetComponent<NameComponent>();
            if (nameComp != null)
            {
                nameComp.SetPersistedName(mDescription.FullName);
            }
        }

        public bool HasFlag(CharacterDescription.SimpleCharacterDescription.CharacterFlags flag)
        {
            return mDescription.SimpleDescription.HasFlag(flag);
        }

        public bool HasAnyFlag(CharacterDescription.SimpleCharacterDescription.CharacterFlags flagSet)
        {
            return mDescription.SimpleDescription.HasAnyFlag(flagSet);
        }

        /// <summary>
        /// Enabling and disabling add and remove this character from the autonomy scheduler's
        /// periodic updates.
        /// </summary>
        private void OnEnable()
        {
            Services.AutonomyScheduler.RegisterPeriodicUpdate(this);
        }

        private void OnDisable()
        {
            // During shutdown the scheduler is not contacted.
            if (!Services.IsShuttingDown)
            {
                Services.AutonomyScheduler.UnRegisterPeriodicUpdate(this);
            }
        }

        private void OnDestroy()
        {
            // OnDestroy can be reached more than once, as the comment further down describes; this
            // flag makes every later call a no-op.
            if (IsDestroyed)
            {
                return;
            }

            if (mDescription != null)
            {
                //Notify listeners
                foreach (var listener in mDescription.GetComponents<ICharacterInstanceListener>())
                {
                    listener.OnInstanceStop();
                }
            }

            if (!Services.IsShuttingDown)
            {
                if (mOwnedItems != null)
                {
                    // The keys are copied first because GetOwnedItem removes entries for deleted
                    // objects, and changing a Dictionary while enumerating it throws.
                    List<OwnableObjectComponent.OwnershipType> ownershipTypes = new List<OwnableObjectComponent.OwnershipType>(mOwnedItems.Keys);
                    foreach (OwnableObjectComponent.OwnershipType ownType in ownershipTypes)
                    {
                        GameObject item = GetOwnedItem(ownType);
                        if (item != null)
                        {
                            var ownableComponent = item.GetComponent<OwnableObjectComponent>();
                            ownableComponent.RemoveOwner(Description.GuidId);
                        }
                    }
                }

                long objId = Utils.GetObjectId(gameObject);
                Services.CharacterManager.RemoveCharacter(objId);

                //It should be possible to destroy the character instance via direct method call, and not just through
                //the default object destroy method, since the instance and the description both have a reference to each other
                //and both hold a reference to the GameObject, it gets tricky to reason out if a reference is still needed or not.
                if (Description != null)
                {
                    Description.OnUninstantiated();
                }
            }

            // Set even during shutdown, when the cleanup above is skipped.
            IsDestroyed = true;
        }

        private void OnValidate()
        {
            // Characters are meant to be spawned by a character spawner, so an active, enabled
            // instance being validated is reported as saved in the level.
            if (isActiveAndEnabled)
            {
                Debug.LogError("Do not save characters in the level directly! Spawn them using a character spawner. Offending Object: " + this.name, this.gameObject);
            }
        }

        /// <summary>
        /// Reads the texture and colour strings for the given part types from the description and
        /// applies them either as the part's pattern layer or as its base layer with the given
        /// shader.
        /// </summary>
        void TrySetTextureAndColor(string partName, VariableBodyPartsComponent partsComp, UnityEngine.Shader shader, CharacterDescription.SimpleCharacterDescription.VariablePartType texturePartType, 
            CharacterDescription.SimpleCharacterDescription.VariablePartType colorPartType, bool isPattern)
        {
            CharacterDescription.SimpleCharacterDescription simpleDesc = mDescription.SimpleDescription;
            string tex = simpleDesc.GetPartData(texturePartType);
            string color = simpleDesc.GetPartData(colorPartType);
            if (isPattern)
            {
                partsComp.ApplyPatternVisualsToPart(partName, tex, color);
            }
            else
            {
                partsComp.ApplyBaseVisualsToPart(partName, tex, color, shader);
            }

        }



        public bool HasAnimatedFaces()
        {
            return true;
        }

        /// <summary>
        /// Prefers the body parts on ThumbnailModel when it is set and has them, falling back to
        /// the component on this GameObject; may return null.
        /// </summary>
        public VariableBodyPartsComponent GetVariableBodyParts()
        {
            VariableBodyPartsComponent bodyParts = ThumbnailModel != null ? ThumbnailModel.GetComponent<VariableBodyPartsComponent>() : null;
            if (bodyParts == null)
            {
                bodyParts = GetComponent<VariableBodyPartsComponent>();
            }
            return bodyParts;
        }


        /// <summary>
        /// Does nothing if no VariableBodyPartsComponent is found.
        /// </summary>
        public void ApplyPartVisuals()
        {
            VariableBodyPartsComponent bodyParts = GetVariableBodyParts();

            if (bodyParts != null)
            {
                var earSetting = mDescription.SimpleDescription.GetPartData(CharacterDescription.SimpleCharacterDescription.VariablePartType.EAR_SHAPE);
                bodyParts.SelectBlendShapePreset("Ears", earSetting);

                var shader = GlobalGameData.Tuning.BodyShader;
                var bodyTexType = CharacterDescription.SimpleCharacterDescription.VariablePartType.BODY_BASE_TEXTURE;
                var bodyColType = CharacterDescription.SimpleCharacterDescription.VariablePartType.BODY_BASE_COLOR;

                // Base layers for head, body and neck are applied before their pattern layers, all
                // sharing the body shader.
                TrySetTextureAndColor("Head", bodyParts, shader, bodyTexType, bodyColType, false);
                TrySetTextureAndColor("Body", bodyParts, shader, bodyTexType, bodyColType, false);
                TrySetTextureAndColor("Neck", bodyParts, shader, bodyTexType, bodyColType, false);

                var patTex = CharacterDescription.SimpleCharacterDescription.VariablePartType.BODY_PATTERN_TEXTURE;
                var patCol = CharacterDescription.SimpleCharacterDescription.VariablePartType.BODY_PATTERN_COLOR;
                
                TrySetTextureAndColor("Head", bodyParts, shader, patTex, patCol, true);
                TrySetTextureAndColor("Body", bodyParts, shader, patTex, patCol, true);
                TrySetTextureAndColor("Neck", bodyParts, shader, patTex, patCol, true);
                

                TrySetTextureAndColor("Eyes", bodyParts, GlobalGameData.Tuning.EyeShader, CharacterDescription.SimpleCharacterDescription.VariablePartType.EYE_TEXTURE, CharacterDescription.SimpleCharacterDescription.VariablePartType.EYE_COLOR, false);
                
                TrySetTextureAndColor("Mouth", bodyParts, GlobalGameData.Tuning.MouthShader, CharacterDescription.SimpleCharacterDescription.VariablePartType.MOUTH_TEXTURE, CharacterDescription.SimpleCharacterDescription.VariablePartType.UNKNOWN, false);
                
                // Thumbnails are only refreshed if they already exist, so this does not create
                // them.
                if (mDescription.AreThumbnailsGenerated())
                {
                    Services.ThumbnailService.RefreshThumbnail(mDescription);
                }
            }
        }

        /// <summary>
        /// The first call only records the current tick and returns; later calls report the time
        /// since the previous call.
        /// </summary>
        public void PeriodicUpdate()
        {
            if (mLastDesireUpdate <= 0)
            {
                mLastDesireUpdate = Services.DateTime.GameTicksElapsed;
                return;
            }

            long currTime = Services.DateTime.GameTicksElapsed;
            long ticksDiff = currTime - mLastDesireUpdate;

            long arbitraryTick = mLastDesireUpdate;
            mLastDesireUpdate = currTime;

            // Elapsed ticks become hours by dividing by 3600000, e.g. 7200000 ticks gives 2.0
            // hours.
            float hoursDiff = ticksDiff / 3600000f;

            // A negative difference is clamped to zero hours after logging.
            if (hoursDiff < 0)
            {
                Debug.LogError("Hours difference was 0? " + hoursDiff + " last update = " + arbitraryTick + " now = " + currTime);
                hoursDiff = 0.0f;
            }

            PeriodicUpdateData updateData = new PeriodicUpdateData(this, hoursDiff);

            // The motive and profession components are called without a null check; the others are
            // optional.
            mMotiveComp.PeriodicUpdate(updateData);
            Profession.PeriodicUpdate(updateData);

            var relationships = Relationships;
            if (relationships != null)
            {
                relationships.PeriodicUpdate(updateData);
            }       

            if (mBuffComp != null)
            {
                mBuffComp.PeriodicUpdate(updateData);
            }

            if (mPostureComp != null && mPostureComp.CurrentPosture != null)
            {
                mPostureComp.CurrentPosture.PeriodicUpdate(updateData);
            }

            if (mObjectivesComp != null)
            {
                mObjectivesComp.PeriodicUpdate();
            }
        }

        /// <summary>
        /// Returns null when nothing is recorded for the type, and forgets the entry when its
        /// object id no longer resolves to an object.
        /// </summary>
        public GameObject GetOwnedItem(OwnableObjectComponent.OwnershipType ownership)
        {
            long objId;
            if (mOwnedItems != null && mOwnedItems.TryGetValue(ownership, out objId))
            {
                GameObject ret = Services.ObjectManager.GetObject(objId);
                if (ret == null)
                {
                    // Remove deleted object from the owned items
                    mOwnedItems.Remove(ownership);
                }

                return ret;
            }

            return null;
        }

        /// <summary>
        /// Overwrites any item already held for the same ownership type, then queues an
        /// ownership-changed event keyed by this GameObject's instance id.
        /// </summary>
        public void SetOwnedItem(OwnableObjectComponent owned)
        {
            if (mOwnedItems == null)
            {
                mOwnedItems = new Dictionary<OwnableObjectComponent.OwnershipType, long>();
            }

            long objId = Utils.GetObjectId(owned.gameObject);
            mOwnedItems[owned.Ownership] = objId;
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kOwnershipChanged, gameObject.GetInstanceID());
        }
        
        /// <summary>
        /// Queues the ownership-changed event whenever the dictionary exists, even if nothing was
        /// held for that type.
        /// </summary>
        public void RelinquishOwnership(OwnableObjectComponent.OwnershipType ownershipType)
        {
            if (mOwnedItems != null)
            {
                mOwnedItems.Remove(ownershipType);
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kOwnershipChanged, gameObject.GetInstanceID());
            }
        }
    }
}
