/*
 * Plays a randomly chosen voice clip for a category of character event on this object. Awake turns
 * the inspector-filled VoiceEffects array into a lookup map, so it must run before PlayVoiceEffect
 * is called. PlayVoiceEffect silently ignores categories with no entry or no clips. Otherwise it
 * fetches an audio source from the audio service and plays the clip at a pitch matched to the
 * current game speed.
 */
using Assets.Scripts.Service;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Components
{
    [DisallowMultipleComponent]
    public class AudioEffectsComponent : MonoBehaviour
    {
        public enum VoiceEffectType
        {
            Unknown,
            Attacking,
            BeingAttacked,
            Dying,
            Misc_Calm,
            Selected
        }

        [System.Serializable]
        public class VoiceEffectTuning
        {
            public VoiceEffectType EffectType;
            public AudioClip[] Clips;
        }

        public VoiceEffectTuning[] VoiceEffects;

        private AudioSource mAudioSource;
        private Dictionary<VoiceEffectType, AudioClip[]> mVoiceEffectsMap;

        private void Awake()
        {
            mVoiceEffectsMap = new Dictionary<VoiceEffectType, AudioClip[]>();
            foreach (VoiceEffectTuning voiceEffectTuning in VoiceEffects)
            {
                // If two entries share an EffectType, the later one in the array replaces the
                // earlier.
                mVoiceEffectsMap[voiceEffectTuning.EffectType] = voiceEffectTuning.Clips;
            }
        }

        public void PlayVoiceEffect(VoiceEffectType voiceType)
        {
            AudioClip[] clip = null;
            if (!mVoiceEffectsMap.TryGetValue(voiceType, out clip))
            {
                return;
            }

            if (clip == null || clip.Length == 0)
            {
                return;
            }

            // The audio source is requested lazily, on the first call that has clips to play, and
            // reused afterwards.
            if (mAudioSource == null)
            {
                mAudioSource = Services.Audio.GetAudioSourceForObject(gameObject);
            }

            // The integer overload excludes the upper bound, so three clips give an index of 0, 1
            // or 2.
            int index = Random.Range(0, clip.Length);
            AudioClip clip2 = clip[index];
            if (clip2 != null)
            {
                // The pitch table is indexed by the numeric value of the current game speed.
                mAudioSource.pitch = Services.Audio.GameSpeedToPitch[(int)Services.DateTime.CurrentGameSpeed];
                mAudioSource.PlayOneShot(clip2);
            }
            else
            {
                Debug.LogError(gameObject.name + " has a null audio clip for voice type: " + voiceType.ToString() + " at index: " + index.ToString());
            }
        }
    }
}
