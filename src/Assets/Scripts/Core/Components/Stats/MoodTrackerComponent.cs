/*
 * Tracks a character's mood stat, maps its value to a mood band that per-character overrides can
 * replace, and reacts whenever the band changes. Start gathers sibling components, subscribes to
 * global events and schedules the first band update. After that, mood stat changes arrive through
 * OnEvent and rerun UpdateMoodBand. A band change updates the eye and mouth tiles, swaps in cached
 * mood thumbnails, raises kMoodBandChanged and decides whether to apply the "thinking of packing
 * bags" buff. Thumbnail events fill and clear a per-mood cache of texture copies, and a static
 * helper scales durations by the current band's haste modifier.
 */
using Assets.Scripts.Components.Abilities;
using Assets.Scripts.Components.Buff;
using Assets.Scripts.Components.Tuning;
using Assets.Scripts.HelperClasses;
using Assets.Scripts.Service;
using Assets.Scripts.Service.Events;
using System.Collections.Generic;
using CoroutineUtils = Assets.Scripts.HelperClasses.CoroutineUtils;
using ThumbnailService = Assets.Scripts.Service.ThumbnailService;

using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Components.Stats {
	[DisallowMultipleComponent]
    public class MoodTrackerComponent : MonoBehaviour, IGlobalEventHandler
    {
		public const string kAnimationSpeedParamName = "AnimationSpeed";
		
		/// <summary>
		/// Global switch. When false, UpdateTileIndexBasedOnCurrentMood returns before recording or
		/// applying any face indices or thumbnails.
		/// </summary>
		public static bool kRenderMoods = true;
		public static int skAnimationSpeedParamHash = Animator.StringToHash(kAnimationSpeedParamName);

		/// <summary>
		/// Values are the animated tile indices passed to ApplyAnimatedTileIndex. SetSleeping uses
		/// 0 (EyesClosed) for the eyes.
		/// </summary>
		public enum FacialAnimationIndex
		{
			EyesClosed = 0,
			Happy = 1,
			Sad = 2,
			Default = 3,
		}

        public Buff.BuffAssetDefinition PackingBagsBuff;
		/// <summary>
		/// If the character has any of these traits, ShouldAddPackingBagsBuff returns false.
		/// </summary>
		public Trait.TraitType[] TraitsThatPreventPackingBags;
		public Buff.BuffAssetDefinition ThinkingOfPackingBagsBuff;
        public Buff.BuffAssetDefinition[] ExclusiveWithPackingBagsBuff;

        private StatData mMoodStatData;
		private TraitComponent mTraitComponent;
		private BuffComponent mBuffComponent;
		private StatisticComponent mStatComponent;

		private VariableBodyPartsComponent mPartsComponent;

		private FacialAnimationIndex mCurrentEyesIndex = FacialAnimationIndex.Default;
		private FacialAnimationIndex mCurrentMouthIndex = FacialAnimationIndex.Default; //mouth index statically determined by band type

		public int MoodValue
		{
			get 
			{
				if (mMoodStatData == null)
				{
					// Falls back to 5 when Start found no mood stat.
					return 5;
				}

				return mMoodStatData.Value; 
			}
		}
		/// <summary>
		/// Stays null until the first UpdateMoodBand runs. Until then CurrentMoodName reports
		/// Neutral and GetMinutesModifiedByHaste uses a scalar of 1.
		/// </summary>
		public MoodTuning.MoodBand CurrentMoodBand { get; private set; }
		public MoodTuning.MoodName CurrentMoodName
		{
			get 
			{
				if (CurrentMoodBand == null)
				{
					return MoodTuning.MoodName.Neutral;
				}
				return CurrentMoodBand.MoodType; 
			}
		}

		public int EyesIndex => (int) mCurrentEyesIndex;
		public int MouthIndex => (int) mCurrentMouthIndex;

        /// <summary>
        /// Set only when the band changes. While it is true, every later update re-adds
        /// ThinkingOfPackingBagsBuff until the packing buff or its exclusive buff appears.
        /// </summary>
        private bool mShouldTryPacking = false;

		/// <summary>
		/// Keyed by MoodType. A band found here replaces the tuned band of the same mood type.
		/// </summary>
		private Dictionary<MoodTuning.MoodName, MoodTuning.MoodBand> mMoodBandOverrides = null;

		/// <summary>
		/// Stays null unless the character has animated faces and generated thumbnails. When it is
		/// null, all thumbnail swapping is skipped.
		/// </summary>
		private Dictionary<MoodTuning.MoodName, ThumbnailService.SavedThumbnail[]> mMoodThumbnailCache = null;
		
        void Start()
        {
            CharacterInstanceComponent charComp = GetComponent<CharacterInstanceComponent>();

			if (charComp != null)
			{
				mStatComponent = charComp.Stats;
				mMoodStatData = mStatComponent.GetStatData(StatType.MOOD);
                mTraitComponent = charComp.Traits;
				mBuffComponent = charComp.GetComponent<BuffComponent>();
				mPartsComponent = charComp.GetVariableBodyParts();
				
				if (mMoodStatData != null)
				{
					int instanceID = this.gameObject.GetInstanceID();

					// Stat change events are filtered to this character's own instance ID. The
					// thumbnail listeners below key on the description object's ID instead.
					Services.EventsManager.AddListener(GlobalEventType.kStatChanged, this.gameObject, instanceID);

					//cache thumbnails only if we need emote thumbnails
					if (mPartsComponent != null && charComp.HasAnimatedFaces() && charComp.Description.AreThumbnailsGenerated())
					{
						int descriptionGameObjId = charComp.Description.gameObject.GetInstanceID();
						mMoodThumbnailCache = new Dictionary<MoodTuning.MoodName, ThumbnailService.SavedThumbnail[]>();
						//this component will refresh thumbnail over-top of character descriptions. We must wait until new textures are rendered.
						Services.EventsManager.AddListener(GlobalEventType.kThumbnailsRendered, this.gameObject, descriptionGameObjId);
						//invalidate thumbnails on the cache
						Services.EventsManager.AddListener(GlobalEventType.kThumbnailsInvalidated, this.gameObject, descriptionGameObjId);
					}
   
                   // Runs the first band computation through a coroutine with a 0.1 argument,
                   // instead of calling it directly from Start.
                   StartCoroutine(CoroutineUtils.InvokeInRealtime(UpdateMoodBand, 0.1f));
				}
			}
        }

		private MoodTuning.MoodBand GetMoodTuningWithOverrides(float moodValue)
		{
			// The base band comes from the mood stat's current value. An override is then looked
			// up by that band's MoodType. For example, with an override for Bad registered, any
			// value that tunes to Bad yields the override band instead.
			MoodTuning.MoodBand band = GlobalGameData.Tuning.MoodData.GetMoodBand(mMoodStatData.Value);
			if (mMoodBandOverrides != null)
			{
				if (mMoodBandOverrides.TryGetValue(band.MoodType, out MoodTuning.MoodBand overrideBand))
				{
					band = overrideBand;
				}
			}
			return band;
		}

        private void UpdateMoodBand()
        {
			// Before the first update, previousMood is Neutral because the band is null. So a
			// first band of Neutral triggers no face update and no event.
			MoodTuning.MoodName previousMood = this.CurrentMoodName;
			this.CurrentMoodBand = GetMoodTuningWithOverrides(mMoodStatData.Value);

            if (this.CurrentMoodBand.MoodType != previousMood)
            {
                UpdateTileIndexBasedOnCurrentMood();
                Services.EventsManager.TriggerEvent(GlobalEventType.kMoodBandChanged, null, this.gameObject.GetInstanceID());

                //packing bags
                if (this.CurrentMoodBand.MoodType == MoodTuning.MoodName.ReallyBad)
                {
                    // Only a change into ReallyBad can start the packing attempt. Every other band
                    // change cancels it.
                    this.mShouldTryPacking = ShouldAddPackingBagsBuff();
                }
                else
                {
                    this.mShouldTryPacking = false;
                }
            }

            if (this.mShouldTryPacking)
            {
                // The attempt ends as soon as either the packing buff or its exclusive buff is
                // present. Until then, each update adds the "thinking" buff again.
                if (mBuffComponent.HasBuff(PackingBagsBuff) ||
                    mBuffComponent.HasBuff(PackingBagsBuff.ExclusiveWith))
                {
                    this.mShouldTryPacking = false;
                }
                else
                {
                    this.mBuffComponent.AddBuff(ThinkingOfPackingBagsBuff);
                }
            }
            else
            {
                // Runs on every update while no attempt is active, so the "thinking" buff is
                // removed even when the band did not change.
                this.mBuffComponent.RemoveBuff(ThinkingOfPackingBagsBuff);
            }
        }

        public void RemovePackingBags()
        {
            // Removes both the packing buff and the buff it is exclusive with, mirroring the pair
            // checked in UpdateMoodBand.
            mBuffComponent.RemoveBuff(PackingBagsBuff);
            mBuffComponent.RemoveBuff(PackingBagsBuff.ExclusiveWith);
        }

        private bool ShouldAddPackingBagsBuff()
        {
            if (this.mBuffComponent.HasImmunity(BuffGrantedImmunities.DESERT_TOWN))
            {
                return false;
            }

            if (this.mTraitComponent.HasAnyTrait(this.TraitsThatPreventPackingBags))
            {
                return false;
            }

            return true;
        }

		/// <summary>
		/// Replaces any earlier override for the same MoodType. The change only shows up at the
		/// next UpdateMoodBand.
		/// </summary>
		public void AddMoodOverride(MoodTuning.MoodBand overrideBand)
		{
			if (mMoodBandOverrides == null)
			{
				mMoodBandOverrides = new Dictionary<MoodTuning.MoodName, MoodTuning.MoodBand>();
			}
			mMoodBandOverrides[overrideBand.MoodType] = overrideBand;
		}

		/// <summary>
		/// Removing a mood with no override is a no-op. The tuned band returns at the next update.
		/// </summary>
		public void RemoveMoodOverride(MoodTuning.MoodName moodName)
		{
			if (mMoodBandOverrides == null)
			{
				return;
			}
			if (mMoodBandOverrides.ContainsKey(moodName))
			{
				mMoodBandOverrides.Remove(moodName);
			}
		}

		public void OnEvent(GlobalEventType eventType, BaseEventData eventData)
		{
			if (eventType == GlobalEventType.kStatChanged)
			{
				if (mMoodStatData != null)
				{
					StatChangedEvent statData = eventData as StatChangedEvent;
                    if (statData != null &&
                        statData.Stat == StatType.MOOD)
                    {
                        // Stat changes for other stats, or events that are not StatChangedEvent,
                        // fall through and do nothing.
                        this.UpdateMoodBand();
						return;
                    }
				}
			} 
			else if (eventType == GlobalEventType.kThumbnailsRendered)
			{
				MoodTuning.MoodName currentMoodName = CurrentMoodName;
				// Captures the freshly rendered thumbnails only once per mood, until
				// kThumbnailsInvalidated clears the cache.
				if (mMoodThumbnailCache != null && !mMoodThumbnailCache.ContainsKey(currentMoodName))
				{
					//This person's thumbnails have been rendered.
					ThumbnailService.SavedThumbnail[] curThumbnails = GetComponent<CharacterInstanceComponent>().Description.GetAllThumbnails();

					//Copy the thumbnails' textures to a cache.  
					ThumbnailService.SavedThumbnail[] savedThumbs = new ThumbnailService.SavedThumbnail[curThumbnails.Length];
					for (int tIndex = 0; tIndex < curThumbnails.Length; tIndex++)
					{
						ThumbnailService.SavedThumbnail thumbnail = curThumbnails[tIndex];
						savedThumbs[tIndex] = new ThumbnailService.SavedThumbnail(thumbnail.ThumbType);
						// Copies the texture into a new SavedThumbnail. Later renders into the
						// description's thumbnails then leave this cached copy unchanged.
						Graphics.CopyTexture(thumbnail.ThumbnailTexture, savedThumbs[tIndex].ThumbnailTexture);
					}

					//cache the "moodType" - thumbnail pair
					mMoodThumbnailCache[currentMoodName] = savedThumbs;
				}
			}
			else if (eventType == GlobalEventType.kThumbnailsInvalidated)
			{
				ClearThumbnailCache();
			}
		}
		
		public void GetThumbnailCached()
		{
		}

		public static int GetMinutesModifiedByHaste(GameObject actor, float minutes)
		{
			float timeoutScalar = 1;
			var moodTracker = actor.GetComponent<MoodTrackerComponent>();
			if (moodTracker != null && moodTracker.CurrentMoodBand != null)
			{
				// The scalar is 1 minus HasteModifier. For example, with 60 minutes and a modifier
				// of 0.25, the scalar is 0.75 and the result is 45. A negative modifier lengthens
				// the duration.
				timeoutScalar = timeoutScalar - moodTracker.CurrentMoodBand.HasteModifier;
			}
			return Mathf.RoundToInt(minutes * timeoutScalar);
		}

		public void SetSleeping(bool isSleeping)
		{
			if (isSleeping)
			{
				mIsSleeping = true;
				if (mPartsComponent != null)
				{
					// Forces the eyes to tile 0 while asleep. UpdateTileIndexBasedOnCurrentMood
					// then skips all face and thumbnail application until waking.
					mPartsComponent.ApplyAnimatedTileIndex("Eyes", 0);
				}
			}
			else
			{
				mIsSleeping = false;
				// On waking, reapplies the face tiles and thumbnails for the current mood.
				UpdateTileIndexBasedOnCurrentMood();
			}
		}

		/// <summary>
		/// Empties the cache but keeps it allocated, so new thumbnail renders can fill it again.
		/// </summary>
		public void ClearThumbnailCache()
		{
			if (mMoodThumbnailCache != null)
			{
				mMoodThumbnailCache.Clear();
			}
		}

        private bool mIsSleeping = false;
		private void UpdateTileIndexBasedOnCurrentMood()
        {
			if (!kRenderMoods)
			{
				return;
			}

			MoodTuning.MoodName moodName = CurrentMoodName;
			// Eyes and mouth are chosen separately, so Unhappy and Content change only the mouth.
			MoodTrackerComponent.FacialAnimationIndex eyesIndex, mouthIndex;
			switch (moodName)
			{
				case MoodTuning.MoodName.ReallyBad:
				case MoodTuning.MoodName.Bad:
					eyesIndex = MoodTrackerComponent.FacialAnimationIndex.Sad;
					mouthIndex = MoodTrackerComponent.FacialAnimationIndex.Sad;
					break;
				case MoodTuning.MoodName.Unhappy:
					eyesIndex = MoodTrackerComponent.FacialAnimationIndex.Default;
					mouthIndex = MoodTrackerComponent.FacialAnimationIndex.Sad;
					break;
				case MoodTuning.MoodName.Neutral:
					eyesIndex = MoodTrackerComponent.FacialAnimationIndex.Default;
					mouthIndex = MoodTrackerComponent.FacialAnimationIndex.Default;
					break;
				case MoodTuning.MoodName.Content:
					eyesIndex = MoodTrackerComponent.FacialAnimationIndex.Default;
					mouthIndex = MoodTrackerComponent.FacialAnimationIndex.Happy;
					break;
				case MoodTuning.MoodName.Good:
				case MoodTuning.MoodName.ReallyGood:
					eyesIndex = MoodTrackerComponent.FacialAnimationIndex.Happy;
					mouthIndex = MoodTrackerComponent.FacialAnimationIndex.Happy;
					break;
				default:
					// An unlisted mood keeps the previously applied indices.
					eyesIndex = this.mCurrentEyesIndex;
					mouthIndex = this.mCurrentMouthIndex;
					break;
			}

			//cache off for "soft" state checks clothed faces are looking at (must be done before animation check)
			this.mCurrentEyesIndex = eyesIndex;
			this.mCurrentMouthIndex = mouthIndex;

			// Indices are recorded even while sleeping, so waking can restore them without
			// recomputing the mood.
			if (!mIsSleeping)
			{
				if (mPartsComponent != null)
				{
					mPartsComponent.ApplyAnimatedTileIndex("Eyes", (int) eyesIndex);
					mPartsComponent.ApplyAnimatedTileIndex("Mouth", (int) mouthIndex);
				}

				if (mMoodThumbnailCache != null)
				{
					CharacterInstanceComponent charComp = GetComponent<CharacterInstanceComponent>();

					if (mMoodThumbnailCache.ContainsKey(moodName))
					{
						//merge the textures. The cached textures are a SUPERSET of the present thumbnails
						ThumbnailService.SavedThumbnail[] curThumbnails = charComp.Description.GetAllThumbnails();
						ThumbnailService.SavedThumbnail[] cachedThumbnails = mMoodThumbnailCache[moodName];
						for (int i = 0; i < curThumbnails.Length; i++)
						{
							// Copies the cached textures over the description's thumbnails by
							// index. This relies on the cached array being at least as long as the
							// current one.
							Graphics.CopyTexture(cachedThumbnails[i].ThumbnailTexture, curThumbnails[i].ThumbnailTexture);
						}
					}
					else if (charComp != null && charComp.Description.AreThumbnailsGenerated())
					{
						// With no cached entry for this mood yet, asks the thumbnail service to
						// refresh the description's thumbnails.
						Services.ThumbnailService.RefreshThumbnail(charComp.Description);
					}
				}
			}
        }

	}
}
