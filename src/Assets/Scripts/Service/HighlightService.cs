using System.Collections.Generic;
using Assets.Scripts.Components;
using Assets.Scripts.Service.Events;
using HighlightPlus;
using UnityEngine;
using UnityEngine.EventSystems;
using CharacterDescription = Assets.Scripts.Components.CharacterDescription;

namespace Assets.Scripts.Service
{
    /// <summary>
    /// Tracks one highlighted object at a time and keeps every HighlightEffect lit for it in
    /// mOutlineEffects, so all of them can be switched off together.
    /// </summary>
    [DisallowMultipleComponent]
    public class HighlightService: MonoBehaviour, IService, IGlobalEventHandler
    {
        // Enable corners on quality levels above this threshold (because of low number of quality levels)
        public int QualityThresholdForEnableCorners = 4;

        public float OutlineAnimationDurationSeconds = 1.0f;

        // Determines how "much" outline alpha should decay (i.e., outline fade out speed) for pulse effect animation
        public float OutlineAnimationMultipler = 1.0f;

        /*
        Determines the seconds in which second animation is active, where outline increases in alpha for a short while, when
        object is interacted with.
    */
        public float OutlineAdditionDuringAnimation = 1.0f;

        public HighlightProfile[] ProfilesBasedOnQuality;
        private HighlightProfile mUsedProfile;

        /// <summary>
        /// Current default color for highlights
        /// </summary>
        public Color CurrentDefaultColor { get; private set; }

        /// <summary>
        /// The object that is highlighted
        /// </summary>
        public GameObject HighlightedObject { get; private set; }

        private List<HighlightEffect> mOutlineEffects = new List<HighlightEffect>();

        public float DefaultLineThickness { get; private set; }

        public void ServiceInit()
        {
        }

        public void ServiceStart()
        {
            // Two quality levels share one profile, clamped to the array. For example, quality
            // level 5 gives index 2, and with only two profiles it clamps to index 1. At least one
            // profile must be assigned.
            int qualityLevel = Mathf.Clamp(QualitySettings.GetQualityLevel() / 2, 0, ProfilesBasedOnQuality.Length - 1);
            mUsedProfile = ProfilesBasedOnQuality[qualityLevel];

            // Characters added after start are picked up in OnEvent so they get the current
            // see-through mode.
            Services.EventsManager.AddListener(GlobalEventType.kPlayerControllableCharacterAdded,
                                               gameObject,
                                               0);
        }

        public bool AllowSeeThrough { get; private set; } = true;

        /// <summary>
        /// Assigns a highlight, or removes the existing one
        /// </summary>
        /// <param name="newHighlighted">The new object to be highlighted</param>
        public void SetHighlighted(GameObject newHighlighted)
        {
            // if this is already highlighted, just leave it
            if (newHighlighted == HighlightedObject)
            {
                // Passing null while nothing is highlighted also returns here, so no change event
                // fires.
                return;
            }

            // remove this object's highlight before setting it, to make sure the glowy particles go away
            RemoveHighlight();

            // set hb which we're caching
            HighlightedObject = newHighlighted;
            if (HighlightedObject == null)
            {
                // A null argument only clears the previous highlight.
                return;
            }

            FactionManager.FactionType factionType = Services.Factions.GetFaction(HighlightedObject);
            Color outlineColor = Services.Factions.GetFactionReactionColor(factionType, Services.Factions.PlayerFactionType);

            // cache the new color
            CurrentDefaultColor = outlineColor;

            mOutlineEffects.Clear();

            // get the highlight effect component
            HighlightEffect highlightEffect = HighlightedObject.GetComponent<HighlightEffect>();
            // The profile is loaded only on a component created here. An existing component keeps
            // its own settings and gets only the faction color.
            if (highlightEffect == null)
            {
                // if we don't have one yet, create it
                highlightEffect = HighlightedObject.AddComponent<HighlightEffect>();
                highlightEffect.ProfileLoad(mUsedProfile);
            }

            highlightEffect.outlineColor = outlineColor;
            // Pushes the new outline color to the materials before the effect is shown.
            highlightEffect.UpdateMaterialProperties();

            // set is as highlighted
            highlightEffect.SetHighlighted(true);

            // tracks the outlines to animate
            mOutlineEffects.Add(highlightEffect);

            // handle any sub-parts
            var children = HighlightedObject.GetComponentsInChildren<HighlightEffect>();
            // GetComponentsInChildren also returns the root's own effect, which is already in the
            // list; Contains keeps it from being added twice.
            foreach (var child in children)
            {
                if( !mOutlineEffects.Contains(child) )
                {
                    mOutlineEffects.Add(child);
                }
            }

            // notify any listeners that our highlight state changed
            Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kHighlightedObjectChanged, 0);
        }

        /// <summary>
        /// Removes the highlight from the currently highlighted object
        /// </summary>
        public void RemoveHighlight()
        {
            // The change event fires only when something was actually highlighted.
            if (HighlightedObject != null)
            {
                foreach (HighlightEffect effect in mOutlineEffects)
                {
                    // Effects can be destroyed together with their objects while still listed.
                    if (effect != null)
                     {
                        effect.SetHighlighted(false);
                    }
                }

                // no need to cache the highlight control variables since we remember them in the data in SetHighlighted
                mOutlineEffects.Clear();

                // notify any listeners that our highlight state changed
                Services.EventsManager.TriggerDelayedEvent(GlobalEventType.kHighlightedObjectChanged, 0);
            }

            HighlightedObject = null;
        }


        /// <summary>
        /// Plays an animation for the currently highlighted object - currently a pulse effect
        /// </summary>
        public void AnimateOutline()
        {
            if( mOutlineEffects.Count > 0 )
            {
                // Only the first entry, the root object's own effect, pulses; child effects do
                // not.
                HighlightEffect effect = mOutlineEffects[0];
                if( effect != null )
                {
                    effect.HitFX(effect.outlineColor, 0.25f, 0.5f);
                }
            }
        }
         
        /// <summary>
        /// Applies only to adult cat characters that exist now; characters added later get the mode
        /// in OnEvent.
        /// </summary>
        public void SetSeeThrough(bool allowed)
        {
            AllowSeeThrough = allowed;
            foreach (var character in Services.CharacterManager.GetAllCharacters())
            {
                var charInstanceComp = character.GetComponent<CharacterInstanceComponent>();
                if (charInstanceComp != null && charInstanceComp.AgeSpecies == CharacterDescription.AgeSpeciesFlags.Adult_Cat)
                {
                    HighlightEffect effect = character.GetComponent<HighlightEffect>();
                    if (effect != null)
                    {
                        effect.seeThrough =  allowed ? SeeThroughMode.AlwaysWhenOccluded : SeeThroughMode.Never;
                        // Refresh is needed for the new see-through mode to take effect.
                        effect.Refresh();
                    }
                }
            }
        }

        public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
        {
            if (eventType == GlobalEventType.kPlayerControllableCharacterAdded)
            {
                ObjectIdEventData objIdEventData = eventData as ObjectIdEventData;
                GameObject actorObj = Services.ObjectManager.GetObject(objIdEventData.ObjectId);
                HighlightEffect effect = actorObj.GetComponent<HighlightEffect>();
                if (effect != null)
                {
                    // Unlike SetSeeThrough, this applies to every added controllable character,
                    // whatever its age or species.
                    effect.seeThrough = AllowSeeThrough ? SeeThroughMode.AlwaysWhenOccluded : SeeThroughMode.Never;
                    effect.Refresh();
                }
            }
        }
    }
}
