/*
 * Singleton that owns the live environmental lighting asset, applies lighting states to its key
 * light, and can ease from the live state to a target asset over time. Update initialises on its
 * first call or after any inspector change, and outside a ready game it also copies the editor's
 * default skybox, reads its shader properties and applies the default lighting. At runtime
 * TriggerCustom snapshots start and destination, then UpdateCustom blends and applies each frame
 * until the blend reaches one.
 */
using System.Collections.Generic;
using UnityEngine;
using Brivatia;

namespace brivatia {
	[ExecuteInEditMode]
	public class GlobalEnvironmentalLightingManager : MonoBehaviour {
		private static GlobalEnvironmentalLightingManager _instance;
		public static bool Exists { get { return _instance != null; } }
		public static bool IsValid { get { return _instance != null; } }
		public static GlobalEnvironmentalLightingManager Instance { get { return _instance; } }

		public Light keyLight { get { return liveGameAsset.keyLight; } }

		private List<string> _skyBoxFloatParameters = new List<string>();
		public List<string> SkyBoxFloatParameters { get { return _skyBoxFloatParameters; } }
		private List<string> _skyBoxColourParameters = new List<string>();
		public List<string> SkyBoxColourParameters { get { return _skyBoxColourParameters; } }
		private List<string> _skyBoxVectorParameters = new List<string>();
		public List<string> SkyBoxVectorParameters { get { return _skyBoxVectorParameters; } }
		private List<string> _skyBoxRangeParameters = new List<string>();
		public List<string> SkyBoxRangeParameters { get { return _skyBoxRangeParameters; } }
		private List<string> _skyBoxTextureParameters = new List<string>();
		public List<string> SkyBoxTextureParameters { get { return _skyBoxTextureParameters; } }

		[Header("These are the live game settings in use")]
		public EnvironmentalLightingAsset liveGameAsset;
		[Header("Editor helper - the last prefab we were editing")]
		public EnvironmentalLightingAsset editorPrefabInUse;

		// -- These settings control toggling of lighting at runtime and on backround scenes loading--
		public bool LightingIsDisabled { get; set; }

		/// <summary>
		/// Any inspector edit makes Update rerun Initialise on its next call.
		/// </summary>
		private void OnValidate() {
			isInitialised = false;
		}

		public void ApplyELASettings(SceneLightingSetup setup, EnvironmentalLightingAsset asset) {
			editorPrefabInUse = asset;
			SomervilleUtils.SetRenderSettingsOnAllScenesWhenInEditor(setup); // we always want to make sure we're up-to-date wrt RenderSettings
			EnvironmentLightingState state = EnvironmentLightingState.CreateFrom(asset);
			ApplySettings(state);

			debugCustomDetails = asset.name;
		}

		public void ApplySettings(EnvironmentLightingState state) {
			// Once lighting is disabled every apply returns early, including ones from a running
			// blend.
			if (LightingIsDisabled)
				return;

			if (liveGameAsset == null) return;
			if (state != null) {
				if (keyLight) {
					// Only the key light is written from the state; ambient light and skybox are
					// not set here.
					state.keyLight.ApplyToLight(keyLight);
				}
			}
		}
		public EnvironmentLightingState CreateSettingsFromLive() {
			EnvironmentLightingState state = new EnvironmentLightingState();
			if (state != null) {
				state.ambientLight = RenderSettings.ambientLight;
				if (keyLight) {
					state.keyLight.SetFromLight(keyLight);
				}
			}
			return state;
		}
		public void DisableLighting() {
			LightingIsDisabled = true;
			// Also deactivates the live asset's GameObject; LightingIsDisabled stays set until
			// written again.
			Utils.EnsureActive(liveGameAsset.gameObject, false);
		}

		bool isInitialised;

		bool useCustom;
		float customTimer;
		float customPeriod;
		EaseTypes easeType = EaseTypes.InExpo;
		EnvironmentLightingState customStart;
		EnvironmentLightingState customEnd;

		EnvironmentLightingState liveSettings;

		private void Initialise() {
			_instance = this;

			// When the game is ready this is null, and the default prefab settings are then skipped.
			WorldEnvironmentSystem em = AppManagerSomerville.IsGameReady ? null : WorldEnvironmentSystem.EditorInstance;

			//--  Initialise our references to get the sky box from live prefab prior to modification   -- 
			Material gameSkyBoxMat = (em != null && em.defaultLightSettingsPrefab.skybox) ? new Material(em.defaultLightSettingsPrefab.skybox) : null;
			// Shader property names are read only when a skybox copy was made; otherwise the
			// parameter lists keep their previous contents.
			if (gameSkyBoxMat) {
				gameSkyBoxMat.name = "SkyBoxRuntimeMaterial";
				
				UnityUtils.GetShaderProperties(gameSkyBoxMat.shader, out _skyBoxFloatParameters, out _skyBoxColourParameters, out _skyBoxVectorParameters, out _skyBoxRangeParameters, out _skyBoxTextureParameters);
			}
			if (liveGameAsset) {
				if (em != null) {
					// The live asset gets the skybox copy and defaults are applied before the live
					// state is captured.
					liveGameAsset.skybox = gameSkyBoxMat;
					ApplyELASettings(em.defaultLightSettingsPrefab, em.defaultLightingSetting);
				}
				liveSettings = EnvironmentLightingState.CreateFrom(liveGameAsset);
			} else {
				liveSettings = new EnvironmentLightingState();
			}

			isInitialised = true;
		}
		// --Entry Points--
		// Runtime
		public void Update() {
			float elapsed = Time.deltaTime;
			if (isInitialised == false) {
				Initialise();
			}
			// In edit mode or on a zero-delta frame, such as when paused with timeScale 0,
			// initialisation still happens but no blend advances.
			if (Application.isPlaying == false ||
				elapsed == 0) {
				return;
			}
			if (useCustom) {
				UpdateCustom(elapsed);
			}
		}

		// --Public Methods--
		public void TriggerCustom(EnvironmentalLightingAsset destination, float period, EaseTypes ease) {
			useCustom = true;
			customTimer = 0f;
			customPeriod = period;
			this.easeType = ease;

			// Starts from the current live state, so triggering mid-blend continues from wherever
			// the previous blend had reached.
			customStart = liveSettings.Duplicate();

			this.customEnd = EnvironmentLightingState.CreateFrom(destination);

			debugCustomDetails = destination.name;
		}

		void UpdateCustom(float elapsed) {
			if (useCustom == false) {
				return;
			}
			// Timer is clamped to the period; for example period 2 and timer 1.5 give blend 0.75
			// before easing, and a zero period jumps straight to blend 1.
			customTimer = Mathf.Min(customTimer + elapsed, customPeriod);
			float blend = 1;
			if (customPeriod > 0f) {
				blend = Mathf.Clamp(customTimer / customPeriod, 0f, 1f);
			}
			blend = Ease.GetValue(easeType, blend);

			liveSettings.Blend(this.customStart, this.customEnd, blend);
			ApplySettings(liveSettings);

			// The blend stops only when the eased value equals exactly 1.
			if (blend == 1) {
				useCustom = false;
			}
		}

		string debugCustomDetails = "no_custom_light_set";
	}
}
