/*
 * Drives the scene's lighting from the in-game hour. Each frame the hour becomes a 0 to 1 fraction
 * of the day, which samples the tuned curves and gradients for sun and moon intensity, sun colour,
 * ambient light, fog and skybox settings, and sets this object's X rotation between the sunrise
 * and sunset angles. Start must run before Update, because it installs the private skybox material
 * copy that Update writes to. A star particle system is started and stopped by hour, and its
 * object is deactivated later in the morning.
 */
using Assets.Scripts.Service;
using UnityEngine;
using System;

namespace Assets.Scripts.Components
{
[DisallowMultipleComponent]
	public class DayNightController : MonoBehaviour
	{
		public Light Sun;

		public Gradient SunLightColorCurve;

		public Gradient AmbientLightColorCurve;

		public AnimationCurve SunIntensityCurve;

		public Gradient DayNightFogColor;

		public AnimationCurve FogDensityCurve;

		public VolumetricFogAndMist2.VolumetricFogManager FogManager;

		public bool EnableFog = false;

		public float IntensityToSwitchFromSunToMoon = 0.3f;

		public float IntensityToSwitchFromMoonToSun = 0.4f;

		public float FogScale = 1f;

		public AnimationCurve AtmosphereThicknessCurve;

		public AnimationCurve ExposureCurve;

		public float SunRiseXRotation = -25f;

		public float SunSetXRotation = 205f;

		public ParticleSystem Stars;

		public Vector3 StarsRotationSpeed;

		public float StarsStopHour = 4f;

		public float StarsStartHour = 22f;

		public float StarsHardStopHour = 8f;

		public Light Moon;

		public AnimationCurve MoonIntensityCurve;

		private Skybox mSkybox;

		private Material mSkyboxMaterial;

		private Quaternion mNightTimeSunRotation;

		private Vector3 mStartingRotation;

		private bool mStarsStopped = true;

		private bool mStarsHardStopped = true;

		private float mGameSpeed = 1f;

		private float mCurrentShadowStrength = 0.75f;

		private void Start()
		{
			// instance the skybox material for modifications per scene we're in
			mSkyboxMaterial = new Material(RenderSettings.skybox);
			// The copy is hidden and not saved, so per-frame SetFloat calls stay off the shared
			// skybox asset.
			mSkyboxMaterial.hideFlags = HideFlags.HideAndDontSave | HideFlags.NotEditable;
			RenderSettings.skybox = mSkyboxMaterial;

			mNightTimeSunRotation = new Quaternion();
			// Only the Y and Z of the starting rotation are kept; Update replaces X every frame.
			mStartingRotation = transform.rotation.eulerAngles;
			mNightTimeSunRotation.eulerAngles = new Vector3(SunRiseXRotation, mStartingRotation.y, mStartingRotation.z);
			Stars.Stop();
			
			RenderSettings.fog = EnableFog;
		}

		public void SetShadowStrength (float shadowStr) {
			mCurrentShadowStrength = shadowStr;

			Sun.shadowStrength = mCurrentShadowStrength;
			Moon.shadowStrength = mCurrentShadowStrength;
		}

		private void Update()
		{
			float gameHour = Services.DateTime.GetHourOfDay();
			// Normalised for curve sampling, e.g. 18:00 gives 0.75.
			float time = (gameHour) / 24f;

			float intensity = SunIntensityCurve.Evaluate(time);
			Sun.intensity = intensity;

			float moonIntensity = MoonIntensityCurve.Evaluate(time);
			Moon.intensity = moonIntensity;

			Moon.enabled = moonIntensity > 0;

			// Two thresholds give hysteresis. With defaults, an intensity of 0.35 keeps the moon
			// as fog light before noon (needs above 0.4) but keeps the sun after noon (drops below
			// 0.3 only later).
			if (gameHour > 12) {
				FogManager.sun = intensity > IntensityToSwitchFromSunToMoon ? Sun : Moon;
			} else {
				FogManager.sun = intensity > IntensityToSwitchFromMoonToSun ? Sun : Moon;
			}
            
			Sun.color = SunLightColorCurve.Evaluate(time);

			RenderSettings.ambientLight = AmbientLightColorCurve.Evaluate(time);

			if (EnableFog) {
				RenderSettings.fogColor = DayNightFogColor.Evaluate(time);
				RenderSettings.fogDensity = FogDensityCurve.Evaluate(time) * FogScale;
			}
			
			float atmosphereThickness = AtmosphereThicknessCurve.Evaluate(time);
			mSkyboxMaterial.SetFloat("_AtmosphereThickness", atmosphereThickness);

			float exposure = ExposureCurve.Evaluate(time);
			mSkyboxMaterial.SetFloat("_Exposure", exposure);

			// Lerp clamps time to 0..1, so at hour 12 (0.5) the defaults give (-25 + 205) / 2 =
			// 90.
			float xRot = Mathf.Lerp(SunRiseXRotation, SunSetXRotation, time);
			Quaternion sunRotation = new Quaternion();
			sunRotation.eulerAngles = new Vector3(xRot, mStartingRotation.y, mStartingRotation.z);
			transform.rotation = sunRotation;

			// stars
			if (gameHour < StarsStopHour || gameHour > StarsStartHour) {
				if (mStarsStopped) {
					mStarsStopped = false;
					Stars.Play();

                    // Both flags start true, so the first night also activates the stars object.
                    if (mStarsHardStopped) {
						Stars.gameObject.SetActive(true);
						mStarsHardStopped = false;
                    }
				}
			} else {
				if (!mStarsStopped) {
					mStarsStopped = true;
					Stars.Stop();
				}

				// Stop only ends emission and live particles remain; the object is deactivated
				// once the hour passes StarsHardStopHour.
				if (!mStarsHardStopped && gameHour > StarsHardStopHour) {
					mStarsHardStopped = true;
					Stars.gameObject.SetActive(false);
				}
			}

			// keep the stars rotating
			if (!Stars.isStopped)
				Stars.transform.Rotate(StarsRotationSpeed * Time.deltaTime * mGameSpeed);
		}
	}
}
