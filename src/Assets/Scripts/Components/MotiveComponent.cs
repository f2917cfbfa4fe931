using System.Collections.Generic;
using Assets.Scripts.Components.Interactions;
using Assets.Scripts.Components.Motives;
using Assets.Scripts.Components.Trait;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using Assets.Scripts.Service.Persistence;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components
{
	/// <summary>
	/// Holds one persisted tracker per Motive. Trackers are created from InitialMotives or from
	/// overrides, and ticked by PeriodicUpdate.
	/// </summary>
	[DisallowMultipleComponent]
	public class MotiveComponent : MonoBehaviour, IPersistable, IGlobalEventHandler
	{
		[PersistedField]
		Dictionary<Motive, MotiveIntensityPair> mMotiveData;

        public MotiveDefinition[] InitialMotives;

        [Tooltip("Disable motives when outside of the fog of war")]
        public bool DisableInFogOfWar = false;

		/// <summary>
		/// Not persisted. It decides whether newly added trackers are started at once or left for
		/// Start to start.
		/// </summary>
		bool mIsStarted;
		public bool IsStarted
		{
			get
			{
				return mIsStarted;
			}
		}

		void Start()
		{
            // Must run before mIsStarted is set. Otherwise AddMotives would start the new trackers
            // and the loop below would start them a second time.
            EnsureInitialized();
            mIsStarted = true;
			foreach (MotiveIntensityPair intensity in mMotiveData.Values)
			{
				intensity.Start(gameObject);
			}
			
			// OnEvent forwards these stat changes to every tracker. OnDestroy removes the
			// listener.
			Services.EventsManager.AddListener( GlobalEventType.kStatChanged, this.gameObject, this.gameObject.GetInstanceID() );
		}

		void OnRestore()
		{
            EnsureInitialized();
            // Keys are collected first because removing from a Dictionary while enumerating it
            // throws.
            List<Motive> keysToRemove = new List<Motive>();
			foreach( KeyValuePair<Motive, MotiveIntensityPair> pair in mMotiveData )
			{
				if( !pair.Value.IsValidOnLoad )
				{
					keysToRemove.Add(pair.Key);
				}
			}
			foreach( var key in keysToRemove )
			{
				Debug.Log( "Removing motive " + key + " because it's no longer valid on load" );
				mMotiveData.Remove(key);
			}

            // check for initial motives having mismatched definitions as recorded in the save data.
            // Key given AddMotiveOverride having this check, we don't need to worry about altering the keys
            // that we're iterating over.
            foreach (MotiveDefinition motiveDef in InitialMotives)
            {
                MotiveIntensityPair motiveData;
                if (mMotiveData.TryGetValue(motiveDef.DesireType, out motiveData) &&
                    !motiveDef.Equals(motiveData.Tuning))
                {
                    // mismatched tuning.  Overriding it.
                    AddMotiveOverride(motiveDef);
                }
            }
            // this is to make sure that any new motives get updated
            AddMotives(InitialMotives);
		}

        /// <summary>
        /// Does nothing once the dictionary exists, so restored data is never replaced. Statistics
        /// are initialized before any tracker is created.
        /// </summary>
        public void EnsureInitialized()
        {
            if (mMotiveData == null)
            {
                StatisticComponent statsComp = GetComponent<StatisticComponent>();
                if (statsComp != null)
                {
                    statsComp.Initialize(false);
                }

                mMotiveData = new Dictionary<Motive, MotiveIntensityPair>();

                AddMotives(InitialMotives);
            }
        }

        // This is a temporary way of dealing with the fact that some objects want to have a persisted motive AND spawning overrides.
        public void AddMotiveOverride(MotiveDefinition newDef)
        {
            MotiveIntensityPair existingMotiveData = null;
            // if our existing def is the same one, we don't need to do anything.
            if (mMotiveData.TryGetValue(newDef.DesireType, out existingMotiveData) && newDef.Equals(existingMotiveData.Tuning))
            {
                return;
            }
            
            MotiveIntensityPair newMotiveData = newDef.CreateMotiveIntensityTracker(gameObject);
            // If there's already a motive, we don't want to lose the value of it.
            // Copy current state of the motive we're replacing
            if (existingMotiveData != null)
            {
                newMotiveData.Copy(existingMotiveData);
                existingMotiveData.OnDestroy();
            }
            mMotiveData[newDef.DesireType] = newMotiveData;

            // make sure we only force start the motive after we read the pair.
            if (mIsStarted)
            {
                newMotiveData.Start(this.gameObject);
            }
            
        }

        /// <summary>
        /// A missing motive is ignored. If InitialMotives has this DesireType, a fresh tracker is
        /// rebuilt from it. Only Value carries over, unlike the full Copy in AddMotiveOverride.
        /// Without a matching initial definition the motive is removed entirely.
        /// </summary>
        public void RemoveMotiveOverride(MotiveDefinition toRemove)
        {
            MotiveIntensityPair existingMotiveData = null;
            // If they don't already have this motive, 
            if (!mMotiveData.TryGetValue(toRemove.DesireType, out existingMotiveData))
            {
                return;
            }
            // remove it from the list
            mMotiveData.Remove(toRemove.DesireType);
            
            // These are similar, but the current spawn data doesn't modify the initial values, which is important.
            MotiveDefinition defaultMotiveDef = null;
            foreach (MotiveDefinition motiveDef in InitialMotives)
            {
                if (motiveDef.DesireType == toRemove.DesireType)
                {
                    defaultMotiveDef = motiveDef;
                    break;
                }
            }

            // Read before OnDestroy tears down the old tracker.
            float value = existingMotiveData.Value;
            existingMotiveData.OnDestroy();
            // create new motive.
            if (defaultMotiveDef != null)
            {
                MotiveIntensityPair newMotiveData = defaultMotiveDef.CreateMotiveIntensityTracker(gameObject);
                newMotiveData.SetValue(value);
                mMotiveData[defaultMotiveDef.DesireType] = newMotiveData;
                if (mIsStarted)
                {
                    newMotiveData.Start(this.gameObject);
                }
            }
        }

		void OnDestroy()
		{
			// During shutdown the events manager is not touched and trackers are not destroyed.
			if( !Services.IsShuttingDown )
			{
				Services.EventsManager.RemoveListener( GlobalEventType.kStatChanged, this.gameObject.GetInstanceID(), 0 );
				if( mMotiveData != null )
				{
					foreach( MotiveIntensityPair intensity in mMotiveData.Values )
					{
						intensity.OnDestroy();
					}
				}
			}
		}

		/// <summary>
		/// Existing DesireTypes are left unchanged. A duplicate DesireType in the input only adds
		/// its first definition.
		/// </summary>
		public void AddMotives(IEnumerable<MotiveDefinition> motives)
		{
            foreach (var motive in motives)
            {
                if (!mMotiveData.ContainsKey(motive.DesireType))
                {
                    var newMotiveData = motive.CreateMotiveIntensityTracker(gameObject);
                    mMotiveData.Add(motive.DesireType, newMotiveData);
                    if (mIsStarted)
                    {
                        newMotiveData.Start(this.gameObject);
                    }
                }
            }
		}

		public void RemoveMotives(IEnumerable<MotiveDefinition> motives)
		{
			// Motives that are not present are skipped without error.
			foreach( MotiveDefinition toRemove in motives )
			{
				MotiveIntensityPair existing;
				if (mMotiveData.TryGetValue(toRemove.DesireType, out existing))
				{
					existing.OnDestroy();
				}
				mMotiveData.Remove(toRemove.DesireType);
			}
		}

		public void ModifyMotive(Motive motive, float change)
		{
			if (mMotiveData.ContainsKey(motive))
			{
				mMotiveData[motive].ChangeValue (change);
			}
		}

		public IEnumerable<Motive> GetMotiveTypes()
		{
			return mMotiveData.Keys;
		}

		/// <summary>
		/// Returns null when the motive is absent. Before Start it warns but still returns the
		/// stored tracker.
		/// </summary>
		public MotiveIntensityPair GetMotiveData(Motive motive)
		{
			if (!mIsStarted)
			{
                Debug.LogWarning("Attempting to get motive " + motive + " from character " + gameObject + " before the motive component has started. This will likely result in untrue values", gameObject);
            }

			MotiveIntensityPair existing;
			if (mMotiveData.TryGetValue(motive, out existing))
			{
				return existing;
			}

			return null;
        }

        public void FreezeMotive(Motive motive, bool isMax)
        {
			// Sometimes motives are frozen before the component initializes, possibly becasue of race conditions in the cutscene or starting prefab instantiation.
			// EnsureInitialized isn't safe to call because it would overwrite restored data when the component is actually started.
			// If someone forces the code into a state where it does try to early initialize, it's a bug, and this log won't save them.
			if (mMotiveData == null)
            {
				Debug.LogWarning("Attempting to get FreezeMotive " + motive + " for character " + gameObject + " before the motives are initialized");
				return;
            }

			MotiveIntensityPair existing;
			// Unknown motives are ignored.
			if (mMotiveData.TryGetValue(motive, out existing))
			{
				existing.FreezeIntensity(isMax);
				existing.FreezeValue(isMax);
			}
		}

		public void UnFreezeMotive(Motive motive)
		{
            // Sometimes motives are frozen before the component initializes, possibly becasue of race conditions in the cutscene or starting prefab instantiation.
            // EnsureInitialized isn't safe to call because it would overwrite restored data when the component is actually started.
            // If someone forces the code into a state where it does try to early initialize, it's a bug, and this log won't save them.
            if (mMotiveData == null)
            {
                Debug.LogWarning("Attempting to get FreezeMotive " + motive + " for character " + gameObject + " before the motives are initialized");
                return;
            }

            MotiveIntensityPair existing;
			if (mMotiveData.TryGetValue(motive, out existing))
			{
				existing.UnfreezeIntensity();
				existing.UnfreezeValue();
			}
		}

		public float GetMotiveValue(Motive motive, float defaultValue)
		{
			MotiveIntensityPair pair = GetMotiveData(motive);
			if (pair == null)
				return defaultValue;

			return pair.Value;
		}

		public bool HasMotive(Motive motive)
		{
			return mMotiveData.ContainsKey(motive);
		}

		/// <summary>
		/// Runs only after Start. Motives satisfied by the current interaction or posture do not
		/// tick this update, but the weather change below still applies to them.
		/// </summary>
		public void PeriodicUpdate(Character.PeriodicUpdateData updateData)
		{
			if (!mIsStarted)
				return;

            // Do not update motives based on various motive ticks if this object is marked as outside of fog of war
            if (DisableInFogOfWar && Services.FogOfWar.IsInCompleteFog(transform.position))
                return;

			float hours = updateData.HoursElapsed;
			foreach( KeyValuePair<Motive, MotiveIntensityPair> pair in mMotiveData )
			{
				Motive motive = pair.Key;
				if( pair.Value.Tuning == null )
				{
					Debug.Log( "Null tuning for desire type " + motive, gameObject );
					continue;
				}
				// Skip updating motive if the current animation/interaction satisfies the motive
				if (Utils.CurrentInteractionSatisfiesMotive(this.gameObject, motive) || Utils.CurrentPostureSatisfiesMotive(this.gameObject, motive))
				{
					continue;
				}

                pair.Value.Update(hours);
            }

            WeatherDefinition currentWeather = Services.Weather.CurrentWeatherDef;
            // Weather applies outside Indoor nav areas, as a per-hour rate times elapsed hours.
            // Only motives this object has are changed.
            if (currentWeather != null && currentWeather.MotiveChangePerHour != null && TerrainService.GetNavMeshAreaTypeAtPos(transform.position) != Utils.NavMeshAreas.Indoor)
            {
                bool hasTrait = TraitComponent.HasTrait(gameObject, TraitType.Fluffy);
                foreach(MotiveFloatPair pair in currentWeather.MotiveChangePerHour)
                {
                    float motiveModifier = pair.Value;
                    // Fluffy doubles only drying-out. Example: -0.5 per hour over 2 hours gives -1
                    // normally and -2 with the trait.
                    if (pair.Motive == Motive.DRYNESS && pair.Value < 0.0f && hasTrait)
                        motiveModifier = motiveModifier * 2.0f;
                    ModifyMotive(pair.Motive, motiveModifier * hours);
                }
            }
        }

		/// <summary>
		/// Only the current interaction can exempt a motive here; posture is not checked.
		/// </summary>
		public bool HasMotivesInStressExit()
		{
			foreach (KeyValuePair<Motive, MotiveIntensityPair> pair in mMotiveData)
			{
				Motive motive = pair.Key;
				if (pair.Value.IsInStressExitRange() && !Utils.CurrentInteractionSatisfiesMotive(this.gameObject, motive))
				{
					return true;
				}
			}

			return false;
		}

		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			if (eventType == GlobalEventType.kStatChanged)
			{
				foreach( var pair in mMotiveData.Values )
				{
					pair.OnStatsChanged();
				}
			}
		}

		/// <summary>
		/// Returns false when the actor has no MotiveComponent.
		/// </summary>
		public static bool HasMotive(GameObject actor, Motive motive)
		{
			MotiveComponent mc = actor.GetComponent<MotiveComponent>();
			if(mc == null)
			{
				return false;
			}

			return mc.HasMotive(motive);
		}
	}
}
