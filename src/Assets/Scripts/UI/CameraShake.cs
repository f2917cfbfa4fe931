using UnityEngine;

namespace Assets.Scripts.UI
{
    // Sits next to CameraMovement on the main camera and shakes it on top of wherever CameraMovement put it
    // (UIService.RequestCameraShake, e.g. when an object is placed).
    [DisallowMultipleComponent]
    public class CameraShake : MonoBehaviour
    {
        private float mIntensity;
        private float mDuration;
        private float mDampening;
        private float mTimeRemaining;

        private Vector3 mAppliedOffset;
        private Vector3 mLastShakenPosition;

        // intensity: max offset in world units, duration: real time seconds,
        // dampening: how quickly the shake dies down over its duration (1 = linearly).
        public void Shake(float intensity, float duration, float dampening)
        {
            // A weaker shake does not cut a stronger one short.
            if (mTimeRemaining > 0f && GetCurrentIntensity() > intensity)
            {
                return;
            }

            mIntensity = intensity;
            mDuration = Mathf.Max(duration, 0.01f);
            mDampening = dampening;
            mTimeRemaining = duration;
        }

        private float GetCurrentIntensity()
        {
            float remaining = Mathf.Clamp01(mTimeRemaining / mDuration);
            return mIntensity * Mathf.Pow(remaining, mDampening);
        }

        private void LateUpdate()
        {
            if (mTimeRemaining <= 0f && mAppliedOffset == Vector3.zero)
            {
                return;
            }

            // Take back our last offset, unless the camera was moved since (then the offset is already gone).
            Vector3 basePosition = transform.localPosition;
            if (basePosition == mLastShakenPosition)
            {
                basePosition -= mAppliedOffset;
            }

            mTimeRemaining -= Time.unscaledDeltaTime;
            mAppliedOffset = mTimeRemaining > 0f ? Random.insideUnitSphere * GetCurrentIntensity() : Vector3.zero;

            transform.localPosition = basePosition + mAppliedOffset;
            mLastShakenPosition = transform.localPosition;
        }

        private void OnDisable()
        {
            if (mAppliedOffset != Vector3.zero && transform.localPosition == mLastShakenPosition)
            {
                transform.localPosition -= mAppliedOffset;
            }
            mAppliedOffset = Vector3.zero;
            mTimeRemaining = 0f;
        }
    }
}
