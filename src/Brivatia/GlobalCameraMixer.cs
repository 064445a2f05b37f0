/*
 * Weights the child cameras of one global Cinemachine mixing camera according to which 3D camera
 * zones and 2D path camera segments contain the player target. Each Update first handles a pending
 * new-game reset, the pause gate and a one-time setup of the brain's custom blends. It then gets
 * the target and path follower from the CameraManager, refreshes the active zone lists in
 * ValidateActiveCameras (which may also start or run a bridge blend between neighbouring paths),
 * activates or deactivates the mixer through the CameraManager, and computes weights in
 * UpdateCameraWeighting. The zone and path lists are static and are rebuilt by
 * ValidateSceneCameras on Awake, on scene load, on editor validation and on reset. For each pair
 * of zones, the transition settings come from the BlendZones table of the last zone entered, keyed
 * by the other zone's GUID.
 */
namespace brivatia {
	using System;
    using System.Collections.Generic;
    using UnityEngine;
    using Cinemachine;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// Awake and ValidateSceneCameras fetch the mixing camera from this same GameObject with
    /// GetComponent, so the attribute guarantees it exists.
    /// </summary>
    [RequireComponent(typeof(CinemachineMixingCamera))]
	public class GlobalCameraMixer : MonoBehaviour {
		/// <summary>
		/// These are per-pair transition settings read from a zone's BlendZones by the neighbour's
		/// GUID. When TryGetValue finds no entry, the default struct is used: Type AVERAGE (enum
		/// value 0), Speed 0, RetainCamera false and no BlendDirection flag set.
		/// </summary>
		[Serializable]
		public struct BlendData {
            [SerializeField]
            public byte[] Serialized_GUID;
			public bool RetainCamera;
			/// <summary>
			/// Speed is used directly as a per-frame Lerp factor. At 1 a weight reaches its target
			/// in one frame, and at 0.1 it closes a tenth of the remaining gap each frame.
			/// </summary>
			[Range(0, 1)]
			public float Speed;
			public BLEND_TYPE Type;
			public CameraZone3D.BLEND_DIRECTION BlendDirection;

			/// <summary>
			/// The constructor's defaults (speed 0.1, LINEAR, X) differ from default(BlendData),
			/// which has Speed 0, AVERAGE and no direction.
			/// </summary>
			public BlendData(byte[] guid, bool retainCam, float speed = 0.1f, BLEND_TYPE type = BLEND_TYPE.LINEAR, CameraZone3D.BLEND_DIRECTION blendDirection = CameraZone3D.BLEND_DIRECTION.X) {
				Serialized_GUID = guid;
				RetainCamera = retainCam;
				Speed = speed;
				Type = type;
				BlendDirection = blendDirection;
			}

			/// <summary>
			/// Equals returns true only when all five fields match; any object that is not a
			/// BlendData gives false.
			/// </summary>
			public override bool Equals(object obj) {
				if (obj is BlendData) {
					BlendData bd = (BlendData)obj;
					if (bd.Serialized_GUID == Serialized_GUID && bd.RetainCamera == RetainCamera && bd.Speed == Speed && bd.Type == Type && bd.BlendDirection == BlendDirection) {
						return true;
					}
				}
				return false;
			}

			public override int GetHashCode() {
				return base.GetHashCode();
			}
		}

		/// <summary>
		/// In the weighting code, AVERAGE moves cameras toward an equal 1/N share, LINEAR weights
		/// them by distance to zone boundaries, and CUT gives one camera full weight and the other
		/// none.
		/// </summary>
		public enum BLEND_TYPE {
			AVERAGE,
			LINEAR,
			CUT
		}

		public enum ZONE_TYPE {
			_2D_PATH,
			_3D_ZONE,
			_BEZIER_ZONE,
			_2D_PATH_DOLLY,
			_3D_ZONE_DOLLY,
			_BEZIER_ZONE_DOLLY
		}

		/// <summary>
		/// ValidateSceneCameras collects mixer cameras that no zone or path owns into this list,
		/// and removes them only after the enumeration of m_CameraWeights has finished, so the
		/// weight collection is not modified while it is being walked.
		/// </summary>
		private List<CinemachineVirtualCameraBase> tempCameraCache = new List<CinemachineVirtualCameraBase>();

		private CinemachineMixingCamera m_GlobalMixingCamera;
        private CameraManager m_CameraManager;

		/// <summary>
		/// Every zone and path known to the mixer is held in static lists. These outlive scene
		/// loads and are replaced or extended by ValidateSceneCameras.
		/// </summary>
		[HideInInspector]
		public static List<CameraZone3D> m_3DCameraZones = new List<CameraZone3D>();
		[HideInInspector]
		public static List<CameraMixerPath> m_2DCameraPaths = new List<CameraMixerPath>();

		/// <summary>
		/// This list holds the 3D zones currently containing the target. The last zone entered is
		/// the reference whose BlendZones drive pair blending. SetActiveCameraZone sets one of the
		/// two last-entered fields and clears the other, and RemoveActiveCameraZone only promotes a
		/// replacement after clearing the removed one, so normally only one is set.
		/// </summary>
		[HideInInspector]
		public static List<CameraZone3D> m_Active3DCameraZones = new List<CameraZone3D>();
		private CameraZone3D m_Last3DZoneEntered;

		/// <summary>
		/// This is the path the follower is on or inside. It is cleared when the target leaves the
		/// path and TestForBridgeBlend finds no bridge at the nearest node.
		/// </summary>
		[HideInInspector]
		public static CameraMixerPath m_Active2DPath = null;
		[HideInInspector]
		public static List<CameraMixerPathCamera> m_Active2DCameraZones = new List<CameraMixerPathCamera>();
		private CameraMixerPathCamera m_Last2DZoneEntered;

		/// <summary>
		/// These start as Linear but are overwritten in Update with the brain's blend settings once
		/// the camera manager is ready. SetDefaultCamera then uses them for zones that don't
		/// override transitions.
		/// </summary>
		private CinemachineBlendDefinition.Style m_DefaultCamZoneInStyle = CinemachineBlendDefinition.Style.Linear;
		private CinemachineBlendDefinition.Style m_DefaultCamZoneOutStyle = CinemachineBlendDefinition.Style.Linear;
		/// <summary>
		/// These names are matched against the From and To fields of brain 0's custom blends, to
		/// find the two transitions between this mixer and the default camera.
		/// </summary>
		private const string m_DefaultCameraName = "CM_2dPathFollowingCamera";
		private const string m_GlobalCameraName = "GlobalCameraMixer";

		[HideInInspector]
		public PathBase m_PathReference;
		[HideInInspector]
		public Transform m_DesiredParentReference;

		[HideInInspector]
		public bool m_MimicPathShape;

		/// <summary>
		/// This is the blend rate shared across frames and set by whichever blend case ran last.
		/// Most readers treat 0 as 1, so a zero speed means an immediate Lerp or a rate of one unit
		/// per second in MoveTowards.
		/// </summary>
		public float lastZoneEnteredSpeed;

		/// <summary>
		/// Once true, Update stops rewriting the brain's custom blends between the mixer and the
		/// default camera.
		/// </summary>
		private bool m_DefaultCamTransValuesSet = false;
		private float m_DefaultCamInTime = 0;
		private float m_DefaultCamZoneOutTime = 0;

		/// <summary>
		/// While a bridge is active, UpdateCameraWeighting returns early and BridgeBlend alone sets
		/// the weights of the two bridge cameras.
		/// </summary>
		private bool m_ActiveBridge;
		/// <summary>
		/// TestForBridgeBlend sets this flag so that the first LINEAR BridgeBlend frame can snap
		/// weights when the target already sits past one of the bridge lines.
		/// </summary>
		private bool m_InitialBridgeSet;
		/// <summary>
		/// This is true at start and after each scene load. The next activation of the mixer passes
		/// InitialBlendOverride so that activation cuts instead of blending.
		/// </summary>
		public bool m_InitialBlend = true;
		private BLEND_TYPE m_BridgeBlendType = BLEND_TYPE.LINEAR;
		private float m_BridgeBlendSpeed = 0.1f;
		private CameraMixerPathCamera m_BridgeStartCamera;
		private CameraMixerPathCamera m_BridgeNeighbourCamera;
		private CameraMixerPath m_BridgeStartPath;
		private CameraMixerPath m_BridgeNeighbourPath;
		private PathNode m_BridgeStartNode;
		private PathNode m_BridgeEndNode;

		// Whenever game across level timestamp
		public static bool ResetNeededForNewGame = false;
		/// <summary>
		/// Update sets this true once it reaches the weighting step.
		/// </summary>
		public static bool GlobalCameraMixerActive = false;

		// Update dampening values to 0 to remove cam shake
        private float xDamp;
        private float yDamp;
        private float zDamp;
        /// <summary>
        /// prevValueCached is true while one set of transposer damping values is stored in xDamp,
        /// yDamp and zDamp and the camera's damping is zeroed. clearVCamDampValues starts true to
        /// request the clearing pass, and cachedValues records that this pass ran.
        /// </summary>
        private bool prevValueCached = false;
        private bool clearVCamDampValues = true;
        private bool cachedValues = false;

        /// <summary>
        /// GetActiveCameras rebuilds this static scratch list, and callers receive this same
        /// instance, so its contents change on the next call.
        /// </summary>
        private static List<CinemachineVirtualCamera> m_ActiveVCams = new List<CinemachineVirtualCamera>();

        /// <summary>
        /// This is a reused buffer for the two weighted-index queries, so they don't allocate a
        /// list each call.
        /// </summary>
        private List<KeyValuePair<CinemachineVirtualCameraBase, float>> m_OrderedCameraWeights = new List<KeyValuePair<CinemachineVirtualCameraBase, float>>();

        private static GlobalCameraMixer instance = null;

        /// <summary>
        /// When true, ValidateSceneCameras scans only sceneJustLoaded and merges the results,
        /// instead of replacing the lists with a scan of all scenes.
        /// </summary>
        bool sceneJustLoadedValid = false;
        Scene sceneJustLoaded;

        private static NoiseSettings m_DefaultNoiseSettings = null;

        /// <summary>
        /// This clears the bridge fields and then removes any active camera belonging to a path
        /// other than activePath. ValidateActiveCameras calls it every frame the follower is on or
        /// inside a path. m_BridgeBlendSpeed is left unchanged. Removal goes through
        /// RemoveActiveCameraZone, so a retained camera that is the only active zone stays.
        /// </summary>
        private void ResetBridgeData(CameraMixerPath activePath) {
			m_ActiveBridge = false;
			m_BridgeStartCamera = null;
			m_BridgeNeighbourCamera = null;
			m_BridgeStartPath = null;
			m_BridgeNeighbourPath = null;
			m_BridgeStartNode = null;
			m_BridgeEndNode = null;
			m_BridgeBlendType = BLEND_TYPE.LINEAR;

			// Remove older active bridges
			for(int i = 0; i < m_2DCameraPaths.Count; i++) {
				for(int j = 0; j < m_2DCameraPaths[i].m_PathCameras.Count; j++) {
					// The active path's own cameras are skipped so that its segments keep their
					// active state.
					if(m_2DCameraPaths[i] != activePath) {
						if(m_Active2DCameraZones.Contains(m_2DCameraPaths[i].m_PathCameras[j])) {
							RemoveActiveCameraZone(m_2DCameraPaths[i].m_PathCameras[j]);
						}
					}
				}
			}
		}

	//--| Getter Functions |----------------------------------------------

		public bool ActiveBridgeBlend { get { return m_ActiveBridge; } }
		public CameraMixerPath BridgeStartPath { get { return m_BridgeStartPath; } }
		public CameraMixerPath BridgeNeighPath { get { return m_BridgeNeighbourPath; } }

		/// <summary>
		/// This resolves the singleton lazily. It finds every GlobalCameraMixer in the loaded
		/// scenes, destroys all but the first, validates that one, sets its priority to 100 and
		/// moves it to the scene root. While playing it is also marked DontDestroyOnLoad, which
		/// Unity applies only to root objects. If none are found, it returns null.
		/// </summary>
		public static GlobalCameraMixer Instance {
			get {
				if(instance == null) {
					var found = SomervilleUtils.FindComponentsInAllScenesAndAppManagerSomerville<GlobalCameraMixer>(true);

					// The loop starts at 1 so that found[0] survives as the single instance.
					for(int i = 1; i < found.Count; i++) {
						DestroyImmediate(found[i]);
					}

					// This local shadows the static field, so the static is assigned explicitly
					// through the class name below.
					GlobalCameraMixer instance = null;

					if(found.Count > 0) {
						instance = found[0];
						instance.ValidateSceneCameras();
						instance.m_GlobalMixingCamera.Priority = 100;
						instance.transform.parent = null;
						if(Application.isPlaying) { DontDestroyOnLoad(instance); }
						GlobalCameraMixer.instance = instance;
					}
				}
				return instance;
			}
		}


	//--| MonoBehaviours |------------------------------------------------


		private void Awake() {
			// If the singleton is already set, this duplicate object destroys itself before
			// subscribing to scene loads or touching the shared static lists. Awake does not
			// assign the singleton itself; the Instance getter does that.
			if(instance != null) {
				Destroy(gameObject);
				return;
			}
            // SceneLoaded adds the zones and paths of each newly loaded scene to the static lists.
            SceneManager.sceneLoaded += SceneLoaded;

			m_GlobalMixingCamera = GetComponent<CinemachineMixingCamera>();
			// ValidateSceneCameras sets the same flag again; here it is set before any scan runs.
			m_GlobalMixingCamera.m_GlobalMixingCamera = true;
			// Standby cameras are updated in a round-robin, as the Cinemachine enum names.
			m_GlobalMixingCamera.m_StandbyUpdate = CinemachineVirtualCameraBase.StandbyUpdateMode.RoundRobin;

			// Clear active zone lists
			m_Active3DCameraZones.Clear();
			// The active lists are static and can hold entries left from an earlier scene, so they
			// are emptied before the full scan.
			m_Active2DCameraZones.Clear();
			m_Active2DPath = null;

			// Find all camera zones, paths, cameras etc...
			ValidateSceneCameras();
			// Setup vector path splines
			for(int i = 0; i < m_2DCameraPaths.Count; i++) {
				// Paths whose PathBase is not yet valid build their runtime spline data here,
				// before any weighting reads spline times from them.
				if(m_2DCameraPaths[i].m_PathBase != null && !m_2DCameraPaths[i].m_PathBase.PathIsValid) {
					m_2DCameraPaths[i].m_PathBase.InitialiseRuntimeData(true);
				}
			}
			// Do intersection tests on overlapping volumes
			for(int i = 0; i < m_3DCameraZones.Count; i++) {
                // Intersection tests run once per zone and per path camera after the full list is
                // known, so each can see all of its neighbours.
                m_3DCameraZones[i].TestForZoneIntersections();
            }
			for(int i = 0; i < m_2DCameraPaths.Count; i++) {
				for(int j = 0; j < m_2DCameraPaths[i].m_PathCameras.Count; j++) {
					m_2DCameraPaths[i].m_PathCameras[j].TestForZoneIntersections();
				}
			}
		}

		/// <summary>
		/// This only raises a flag. The reset itself runs at the start of the next Update.
		/// </summary>
		public static void OnNewGameStarted() {
			ResetNeededForNewGame = true;
		}

		/// <summary>
		/// This empties all static zone, path and active lists and clears the bridge and
		/// last-entered state. It then rescans every scene in full mode, because
		/// sceneJustLoadedValid is forced false first.
		/// </summary>
		private void DoResetForNewGame() {
			// Reset bridge data
			ResetBridgeData();

			// Clear existing level data
			m_3DCameraZones.Clear();
			// The lists are cleared rather than replaced, although the full scan below assigns new
			// lists anyway.
			m_2DCameraPaths.Clear();
			m_Active3DCameraZones.Clear();
			m_Active2DPath = null;
			m_Active2DCameraZones.Clear();
			tempCameraCache.Clear();

			// The camera manager is taken from CameraManager.Instance here, whereas Update looks
			// it up through the app manager's game status when the field is null.
			m_CameraManager = CameraManager.Instance;
			m_Last3DZoneEntered = null;
			m_Last2DZoneEntered = null;
			m_ActiveVCams.Clear();

			m_PathReference = null;
			m_DesiredParentReference = null;

			sceneJustLoadedValid = false;
			ValidateSceneCameras();
		}

		/// <summary>
		/// Unlike the overload that takes a path, this only clears the bridge fields and leaves the
		/// active camera lists alone.
		/// </summary>
		private void ResetBridgeData() {
			m_ActiveBridge = false;
			m_BridgeStartCamera = null;
			m_BridgeNeighbourCamera = null;
			m_BridgeStartPath = null;
			m_BridgeNeighbourPath = null;
			m_BridgeStartNode = null;
			m_BridgeEndNode = null;
			m_BridgeBlendType = BLEND_TYPE.LINEAR;
		}

		/// <summary>
		/// This returns a short status string, for example "Bridge:CamA-&gt;CamB LINEAR". When a
		/// bridge is flagged but either camera is null, it returns a red rich-text warning.
		/// </summary>
		public string GetBridgeDebug() {
			if(!m_ActiveBridge) { return "Bridge:none"; }

			if(m_BridgeStartCamera == null || m_BridgeNeighbourCamera == null) {
				return UnityUtils.AddRichTextColourTag("Bridge:Bad Data Found!", Color.red);
			}
			return string.Format("Bridge:{0}->{1} {2}", m_BridgeStartCamera.name, m_BridgeNeighbourCamera.name, m_BridgeBlendType.ToString());
		}

		/// <summary>
		/// The pending reset is consumed before the pause check, so it runs even while the game is
		/// paused or not ready.
		/// </summary>
		private void Update() {
			// Check for game time stamp issues to fix issues with cameras in editor and while testing
			if(ResetNeededForNewGame) {
				ResetNeededForNewGame = false;
				DoResetForNewGame();
			}

			// Check for game paused
			if(!AppManagerSomerville.IsGameReadyAndNotPausedOrShuttingDown) {
				// Nothing below runs while paused or not ready, so weights, activation and damping
				// all freeze.
				return;
			}

			// Set transition speeds to and from default cams
			if(!m_DefaultCamTransValuesSet && CinemachineCore.Instance != null && CinemachineCore.Instance.BrainCount > 0) {
				// The brain's custom blend asset is changed in place, so these settings persist on
				// that asset.
				var blendSettings = CinemachineCore.Instance.GetActiveBrain(0).m_CustomBlends;
				for(int i = 0; i < blendSettings.m_CustomBlends.Length; i++) {
					if(string.Equals(blendSettings.m_CustomBlends[i].m_From, m_GlobalCameraName) && string.Equals(blendSettings.m_CustomBlends[i].m_To, m_DefaultCameraName)) {
						blendSettings.m_CustomBlends[i].m_Blend.m_Style = CinemachineBlendDefinition.Style.Cut;
						blendSettings.m_CustomBlends[i].m_Blend.m_Time = 0;
					} else if(string.Equals(blendSettings.m_CustomBlends[i].m_From, m_DefaultCameraName) && string.Equals(blendSettings.m_CustomBlends[i].m_To, m_GlobalCameraName)) {
						blendSettings.m_CustomBlends[i].m_Blend.m_Style = CinemachineBlendDefinition.Style.Cut;
						blendSettings.m_CustomBlends[i].m_Blend.m_Time = 0;
					}
				}
			}
			
			
			// Validate the player transforms are not null
			if(!AppManagerSomerville.Helper_PlayerEntity) return;
			
			
			// Get the camera manager from gamestatus
			if(m_CameraManager == null) {
				// Each link in the chain is checked, so a missing singleton, game status or camera
				// manager just defers the update to a later frame.
				if(AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager) {
					m_CameraManager = AppManagerSomerville.singleton.gameStatus.cameraManager;
				}
				if(!m_CameraManager) { return; }
			}
			
			// Set variables for cam transitions
			if(!m_DefaultCamTransValuesSet) {
				// After the camera manager exists, both transitions become a two-second EaseInOut,
				// and these become the defaults that SetDefaultCamera restores for zones without
				// overrides.
				var blendSettings = CinemachineCore.Instance.GetActiveBrain(0).m_CustomBlends;
				for(int i = 0; i < blendSettings.m_CustomBlends.Length; i++) {
					if(string.Equals(blendSettings.m_CustomBlends[i].m_From, m_GlobalCameraName) && string.Equals(blendSettings.m_CustomBlends[i].m_To, m_DefaultCameraName)) {
						blendSettings.m_CustomBlends[i].m_Blend.m_Style = CinemachineBlendDefinition.Style.EaseInOut;
						blendSettings.m_CustomBlends[i].m_Blend.m_Time = 2;
						m_DefaultCamZoneInStyle = blendSettings.m_CustomBlends[i].m_Blend.m_Style;
						m_DefaultCamInTime = blendSettings.m_CustomBlends[i].m_Blend.m_Time;
					} else if(string.Equals(blendSettings.m_CustomBlends[i].m_From, m_DefaultCameraName) && string.Equals(blendSettings.m_CustomBlends[i].m_To, m_GlobalCameraName)) {
						blendSettings.m_CustomBlends[i].m_Blend.m_Style = CinemachineBlendDefinition.Style.EaseInOut;
						blendSettings.m_CustomBlends[i].m_Blend.m_Time = 2;
						m_DefaultCamZoneOutStyle = CinemachineBlendDefinition.Style.EaseInOut;
						m_DefaultCamZoneOutTime = 2;
					}
				}
				m_DefaultCamTransValuesSet = true;
			}


			// The target transform and the path follower come from the camera manager. The
			// follower may be null, and the 2D path logic only runs when it is present.
			Transform target;
			EntityComponentPathFollower pathFollower;
			m_CameraManager.GetTarget(out target, out pathFollower);


			// Update active zone lists
			ValidateActiveCameras(target, pathFollower);
			

			// Activate and deactivate when needed
			if(m_Active3DCameraZones.Count > 0 || m_Active2DCameraZones.Count > 0) {
				// Only the first activation after start or a scene load passes
				// InitialBlendOverride, so the cut applies once.
				if(m_InitialBlend) {
					m_CameraManager.ActivateExternalCamera(m_GlobalMixingCamera, CameraManager.eExternalCameraType.Global, false, (m_GlobalMixingCamera.Priority != CameraManager.ActiveCameraPriority) ? true : false, true, InitialBlendOverride);
					m_InitialBlend = false;
				} else {
					m_CameraManager.ActivateExternalCamera(m_GlobalMixingCamera, CameraManager.eExternalCameraType.Global, false, (m_GlobalMixingCamera.Priority != CameraManager.ActiveCameraPriority) ? true : false, true);
				}
			} else {
				// With no active zones, the mixer is handed back to the camera manager and the
				// weights are left as they are.
				m_CameraManager.DeactivateExternalCamera(m_GlobalMixingCamera);
			}

			// Process the blending data
			UpdateCameraWeighting(target, pathFollower);

			// This flag is set even when no zones are active.
			GlobalCameraMixerActive = true;

            // Apply dampening clear for cam shake only when need
            if (prevValueCached && !clearVCamDampValues)
            {
                // Iterate through all valid cameras within the zone
                for (int i = 0; i < m_ActiveVCams.Count; i++)
                {
                    // On a frame after the clearing pass has finished, calling CacheClearDampening
                    // with prevValueCached set restores the stored damping. Trace with one active
                    // camera: frame 1 zeros its damping, frame 2 ends the clearing pass, and frame
                    // 3 restores the values.
                    CacheClearDampening(m_ActiveVCams[i]);
                }
            }

            // While clearVCamDampValues is still true, this performs or finishes the clearing
            // pass.
            UpdateDampeningValues();
        }


		public CinemachineMixingCamera GetGlobalCameraMixerCam() { return m_GlobalMixingCamera; }


	//--| Mixer Script |--------------------------------------------------


		private void UpdateCameraWeighting(Transform playerTrans, EntityComponentPathFollower pathFollower) {
			// N counts both lists together. Every share below is relative to it, so with one 3D
			// and one 2D zone N is 2.
			int totalActiveCams = m_Active3DCameraZones.Count + m_Active2DCameraZones.Count;

			// Check if no active cameras
			if((m_Active3DCameraZones.Count == 0 && m_Active2DCameraZones.Count == 0) || m_ActiveBridge) {
				// Weights stay as they are when nothing is active, and during a bridge BridgeBlend
				// has already set them this frame.
				return;
			}

			// Check if just one active camera
			if(m_Active3DCameraZones.Count == 1 && m_Active2DCameraZones.Count == 0) {
				if(m_GlobalMixingCamera && m_Active3DCameraZones[0].m_Camera) {
					// A lone active camera climbs to weight 1 at lastZoneEnteredSpeed per second,
					// or 1 per second when that is 0. At 60 fps and speed 0, that is about 0.0167
					// per frame, reaching 1 in one second.
					m_GlobalMixingCamera.SetWeight(m_Active3DCameraZones[0].m_Camera, Mathf.MoveTowards(m_GlobalMixingCamera.GetWeight(m_Active3DCameraZones[0].m_Camera), 1, (lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1) * Time.deltaTime));
					return;
				}
			} else if(m_Active3DCameraZones.Count == 0 && m_Active2DCameraZones.Count == 1) {
				if(m_GlobalMixingCamera && m_Active2DCameraZones[0].Camera) {
					// The single 2D segment case mirrors the lone 3D case. If the camera reference
					// is null, nothing is changed this frame.
					m_GlobalMixingCamera.SetWeight(m_Active2DCameraZones[0].Camera, Mathf.MoveTowards(m_GlobalMixingCamera.GetWeight(m_Active2DCameraZones[0].Camera), 1, (lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1) * Time.deltaTime));
					return;
				}
			} else {

				// Grab the time on the path to check where in the path the player is
				float splineTime = pathFollower ? pathFollower.GetLastPathTime() : -1;

				// Mix camera weights for 3D to 2D and 2D to 2D for last zone entered
				if(m_Last3DZoneEntered != null) {
					// avgWeight accumulates the target weight for the reference zone, and the
					// final Lerp below moves it there. The flag records whether any other zone
					// contributed.
					float avgWeight = 0;
					bool _2DActive = false;

					// Check if any other 3D cameras are active
					for(int i = 0; i < m_Active3DCameraZones.Count; i++) {
						// Destroyed zones and the reference zone itself are skipped, so only
						// neighbours are blended against the reference.
						if(m_Active3DCameraZones[i] == null) { continue; } 
						if(m_Last3DZoneEntered == m_Active3DCameraZones[i]) { continue; }
						_2DActive = true;

						// Find the transition data
						BlendData bd;
						// If the reference has no entry for this neighbour, bd is the default
						// struct: AVERAGE with Speed 0, so the Lerp leaves the neighbour's weight
						// unchanged.
						m_Last3DZoneEntered.BlendZones.TryGetValue(m_Active3DCameraZones[i].GUID, out bd);

						switch(bd.Type) {
							case BLEND_TYPE.AVERAGE:
                                // The neighbour moves toward an equal 1/N share.
                                float weight = Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_Active3DCameraZones[i].m_Camera), 1f / totalActiveCams, bd.Speed);
                                m_GlobalMixingCamera.SetWeight(m_Active3DCameraZones[i].m_Camera, weight);
                                // The reference gains (1/N)/(1/(N-1)) = (N-1)/N per neighbour.
                                // With N = 2, the neighbour targets 0.5 and the reference gets
                                // 0.5.
                                avgWeight += (1f / totalActiveCams) / (1f / (totalActiveCams - 1));
								break;

							case BLEND_TYPE.CUT:
                                // CUT compares the player's distance to the two zone centres. The
                                // nearer zone's camera gets 1 at once, and avgWeight mirrors the
                                // reference's weight. lastZoneEnteredSpeed is zeroed so the final
                                // Lerp uses factor 1 and keeps the snap.
                                if (Vector3.Distance(playerTrans.position, m_Last3DZoneEntered.transform.position) > Vector3.Distance(playerTrans.position, m_Active3DCameraZones[i].transform.position))
                                {
                                    m_GlobalMixingCamera.SetWeight(m_Active3DCameraZones[i].m_Camera, 1);
                                    m_GlobalMixingCamera.SetWeight(m_Last3DZoneEntered.m_Camera, 0);
									avgWeight = 0;
									lastZoneEnteredSpeed = 0;
                                }
                                else
                                {
                                    m_GlobalMixingCamera.SetWeight(m_Active3DCameraZones[i].m_Camera, 0);
                                    m_GlobalMixingCamera.SetWeight(m_Last3DZoneEntered.m_Camera, 1);
									avgWeight = 1;
									lastZoneEnteredSpeed = 0;
                                }
								break;

							// LINEAR measures the player against the facing boundary of each zone
							// along the flagged axes. When several flags are set, later axes
							// overwrite the outputs of earlier ones, so Z wins over X.
							case BLEND_TYPE.LINEAR:
								// Do liner blending
								Vector3 inToPtNear;
								// minDistanceIn is measured from the reference zone's boundary and
								// minDistanceOut from the neighbour's. Each call uses the other
								// zone to pick which face counts.
								Vector3 inToPtFar;
								float minDistanceIn = float.MaxValue;
								float minDistanceOut = float.MaxValue;
								float totalDistance = 0;
								

								// Use x component to figure out weighting
								if((bd.BlendDirection & CameraZone3D.BLEND_DIRECTION.X) > 0) {
									CalculateLinearWeightingInDir(playerTrans.position, m_Last3DZoneEntered.transform, m_Active3DCameraZones[i].transform, 0, out inToPtNear, out minDistanceIn, true);
									CalculateLinearWeightingInDir(playerTrans.position, m_Active3DCameraZones[i].transform, m_Last3DZoneEntered.transform, 0, out inToPtFar, out minDistanceOut, true);

									// On X, the span is the distance between the two chosen
									// boundary points.
									totalDistance = Vector3.Distance(inToPtNear, inToPtFar);
								}
								 // Use y component to figure out weighting
								if((bd.BlendDirection & CameraZone3D.BLEND_DIRECTION.Y) > 0) {
									CalculateLinearWeightingInDir(playerTrans.position, m_Last3DZoneEntered.transform, m_Active3DCameraZones[i].transform, 1, out inToPtNear, out minDistanceIn, false);
									CalculateLinearWeightingInDir(playerTrans.position, m_Active3DCameraZones[i].transform, m_Last3DZoneEntered.transform, 1, out inToPtFar, out minDistanceOut, false);

									// On the Y axis the two boundary distances are heights, so
									// their sum is the span the blend runs over.
									totalDistance = minDistanceIn + minDistanceOut;
								}
								 // Use z component to figure out weighting
								if((bd.BlendDirection & CameraZone3D.BLEND_DIRECTION.Z) > 0) {
									CalculateLinearWeightingInDir(playerTrans.position, m_Last3DZoneEntered.transform, m_Active3DCameraZones[i].transform, 2, out inToPtNear, out minDistanceIn, true);
									CalculateLinearWeightingInDir(playerTrans.position, m_Active3DCameraZones[i].transform, m_Last3DZoneEntered.transform, 2, out inToPtFar, out minDistanceOut, true);

									totalDistance = Vector3.Distance(inToPtNear, inToPtFar);
								}

								// The neighbour's target is (1/N) times the fraction of the span
								// still ahead of it. For example, with N = 2, a span of 4, a
								// reference distance of 1 and a neighbour distance of 3: the
								// neighbour targets 0.5 × 3/4 = 0.375, and the reference gains 0.5
								// × 1/4 = 0.125.
								float linearWeight = (1f / totalActiveCams) * (minDistanceOut / totalDistance);
								m_GlobalMixingCamera.SetWeight(m_Active3DCameraZones[i].m_Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_Active3DCameraZones[i].m_Camera), linearWeight, bd.Speed));
								avgWeight += ((1f / totalActiveCams) / (1f / (totalActiveCams - 1))) * (minDistanceIn / totalDistance);

								// The pair's speed becomes the shared rate used for the
								// reference's final Lerp and for fading zones elsewhere.
								lastZoneEnteredSpeed = bd.Speed;
								break;
						}
					}

					// Check any active paths
					if(m_Active2DPath && m_Active2DCameraZones.Count > 0) {
						// Each active path camera is blended against the reference 3D zone. The
						// helper assigns rather than adds to avgWeight, so the last path camera's
						// result replaces any value accumulated above.
						for(int i = 0; i < m_Active2DCameraZones.Count; i++) {
							BlendData bd;
							m_Last3DZoneEntered.BlendZones.TryGetValue(m_Active2DCameraZones[i].GUID, out bd);
							_2DTo3DCameraBlend(playerTrans.position, bd, totalActiveCams, splineTime, pathFollower, m_Last3DZoneEntered, m_Active2DCameraZones[i], false, ref avgWeight);
							_2DActive = true;
						}
					}

					// If no expected active zone is found
					if(!_2DActive) {
						// With no neighbour counted, the target equals the current weight, so the
						// Lerp below leaves the reference unchanged.
						avgWeight = m_GlobalMixingCamera.GetWeight(m_Last3DZoneEntered.m_Camera);
					}
					// The reference moves toward its accumulated target. The factor is
					// lastZoneEnteredSpeed as left by the last case above, or 1 when that is 0.
					m_GlobalMixingCamera.SetWeight(m_Last3DZoneEntered.m_Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_Last3DZoneEntered.m_Camera), avgWeight, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
				}

				// The 2D reference branch runs independently of the 3D branch above, and it needs
				// both an active path and a last segment.
				if(m_Active2DPath && m_Last2DZoneEntered != null) {
					float avgWeight = 0;
					bool _3DActive = false;
                    // A spline time of -1 means the follower has no last path time, so the closest
                    // time on the active path is used instead. In that case pathFollower must be
                    // non-null.
                    float linearTime = splineTime != -1 ? splineTime : pathFollower.GetClosestPathTime(m_Active2DPath.m_PathBase);

					// Check for other active paths
					for(int i = 0; i < m_Active2DCameraZones.Count; i++) {
						// Only other segments are blended against the reference segment; the
						// reference is handled after the loop.
						if(m_Last2DZoneEntered == m_Active2DCameraZones[i]) { continue; }
						_3DActive = true;

						// Find the transition data
						BlendData bd;
						// A missing entry gives the default struct, which is AVERAGE with Speed 0,
						// so that neighbour's weight does not move.
						m_Last2DZoneEntered.BlendZones.TryGetValue(m_Active2DCameraZones[i].GUID, out bd);

						switch(bd.Type) {
							case BLEND_TYPE.AVERAGE:
                                // Use spline time to find weighting
                                float weight = Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_Active2DCameraZones[i].Camera), 1f / totalActiveCams, bd.Speed);
								m_GlobalMixingCamera.SetWeight(m_Active2DCameraZones[i].Camera, weight);
                                // This uses the same (N-1)/N share per neighbour as the 3D AVERAGE
                                // case.
                                avgWeight += (1f / totalActiveCams) / (1f / (totalActiveCams - 1));

                                lastZoneEnteredSpeed = bd.Speed;
                                break;

							case BLEND_TYPE.CUT:
								// Each distance is the spline-time gap to the nearer end of that
								// segment. For example, with reference segment 0..10, neighbour
								// segment 8..20 and time 9.5, the reference gap is min(9.5, 0.5) =
								// 0.5 and the neighbour gap is min(1.5, 10.5) = 1.5, so the
								// neighbour becomes nearCam.
								float nearDistance = linearTime - m_Last2DZoneEntered.PathStartPosition < m_Last2DZoneEntered.PathEndPosition - linearTime ? linearTime - m_Last2DZoneEntered.PathStartPosition : m_Last2DZoneEntered.PathEndPosition - linearTime;
								float farDistance = linearTime - m_Active2DCameraZones[i].PathStartPosition < m_Active2DCameraZones[i].PathEndPosition - linearTime ? linearTime - m_Active2DCameraZones[i].PathStartPosition : m_Active2DCameraZones[i].PathEndPosition - linearTime;

								CameraMixerPathCamera nearCam = null;
								CameraMixerPathCamera farCam = null;

								// The segment whose end is farther away becomes nearCam. A speed
								// of 1 or more leaves farCam null, which selects the instant
								// switch below.
								if(nearDistance < farDistance) {
									nearCam = m_Active2DCameraZones[i];
									if(bd.Speed < 1) {
										farCam = m_Last2DZoneEntered;
                                    }
                                } else {
									nearCam = m_Last2DZoneEntered;
                                    if (bd.Speed < 1) {
                                            farCam = m_Active2DCameraZones[i];
									}
								}

								if(nearCam && !farCam) {
									// An instant switch gives nearCam full weight and then returns
									// from the whole method. Later segments, the 3D loop and the
									// reference's final Lerp are all skipped this frame.
									m_GlobalMixingCamera.SetWeight(nearCam.Camera, 1, true);
									return;
								}

                                // Blend towards zone weighting until the current zone is no longer active
                                m_GlobalMixingCamera.SetWeight(nearCam.Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(nearCam.Camera), 1, bd.Speed));
								// Otherwise the two cameras lerp toward 1 and 0 at the pair's
								// speed, and the method also returns here.
								m_GlobalMixingCamera.SetWeight(farCam.Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(farCam.Camera), 0, bd.Speed));
								return;

							case BLEND_TYPE.LINEAR:
								// near and far are the gaps to the nearest end of each segment,
								// and nearToLinear and farToLinear are those ends. For example,
								// with reference 0..10, neighbour 8..20 and time 9: near = 1 at
								// end 10, and far = 1 at start 8, so the span is 2.
								float near = linearTime - m_Last2DZoneEntered.PathStartPosition < m_Last2DZoneEntered.PathEndPosition - linearTime ? linearTime - m_Last2DZoneEntered.PathStartPosition : m_Last2DZoneEntered.PathEndPosition - linearTime;
								float nearToLinear = linearTime - m_Last2DZoneEntered.PathStartPosition < m_Last2DZoneEntered.PathEndPosition - linearTime ? m_Last2DZoneEntered.PathStartPosition : m_Last2DZoneEntered.PathEndPosition;
								float far = linearTime - m_Active2DCameraZones[i].PathStartPosition < m_Active2DCameraZones[i].PathEndPosition - linearTime ? linearTime - m_Active2DCameraZones[i].PathStartPosition : m_Active2DCameraZones[i].PathEndPosition - linearTime;
								float farToLinear = linearTime - m_Active2DCameraZones[i].PathStartPosition < m_Active2DCameraZones[i].PathEndPosition - linearTime ? m_Active2DCameraZones[i].PathStartPosition : m_Active2DCameraZones[i].PathEndPosition;
								float totalDistance = Mathf.Abs(nearToLinear - farToLinear);

								// Continuing the example with N = 2, the neighbour targets 0.5 ×
								// 1/2 = 0.25, and the reference gains 0.5 × 1/2 = 0.25.
								float blendWeight = Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_Active2DCameraZones[i].Camera), (1f / totalActiveCams) * (far / totalDistance), bd.Speed);
                                m_GlobalMixingCamera.SetWeight(m_Active2DCameraZones[i].Camera, blendWeight);
								avgWeight += ((1f / totalActiveCams) / (1f / (totalActiveCams - 1))) * (near / totalDistance);

								lastZoneEnteredSpeed = bd.Speed;

								break;
                        }
					}

					// Check for active 3D zones
					for(int i = 0; i < m_Active3DCameraZones.Count; i++) {
						BlendData bd;
						m_Last2DZoneEntered.BlendZones.TryGetValue(m_Active3DCameraZones[i].GUID, out bd);
						// Each active 3D zone is blended against the reference segment.
						// weightFor2D is true, so the helper reports the reference segment's
						// weight, and it overwrites avgWeight.
						_2DTo3DCameraBlend(playerTrans.position, bd, totalActiveCams, splineTime, pathFollower, m_Active3DCameraZones[i], m_Last2DZoneEntered, true, ref avgWeight);
						_3DActive = true;
					}

					// With no other zone counted, the target is the current weight, so the Lerp
					// leaves the reference alone.
					if(!_3DActive) {
						avgWeight = m_GlobalMixingCamera.GetWeight(m_Last2DZoneEntered.Camera);
					}
					m_GlobalMixingCamera.SetWeight(m_Last2DZoneEntered.Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_Last2DZoneEntered.Camera), avgWeight, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
				}
			}
		}

		/// <summary>
		/// This blends one 3D zone against one path camera, using the player's distance to a
		/// crossing line at the path's end and to the zone's nearest face along the flagged axis.
		/// It writes both weights. Through weight it returns the weight of whichever camera is the
		/// caller's reference: the 2D camera when weightFor2D is true, otherwise the 3D camera.
		/// </summary>
		private void _2DTo3DCameraBlend(Vector3 playerPos, BlendData blendData, int totalActiveCams, float splineTime, EntityComponentPathFollower pathFollower, CameraZone3D cam3D, CameraMixerPathCamera cam2D, bool weightFor2D, ref float weight) {
            // The same -1 fallback to the closest path time applies here. It reads m_Active2DPath,
            // so that must be set.
            float linearTime = splineTime != -1 ? splineTime : pathFollower.GetClosestPathTime(m_Active2DPath.m_PathBase);

            // Attain the distances from the lead in/out points of the zone
            Vector3 leftPos, rightPos;
			// The first node of the path is used when the time is nearer this camera's start
			// position, otherwise the last node. The nearest point on that node's left-right line
			// is the path-side boundary.
			cam2D.MixCamPath.m_PathBase.GetPathNodeLeftRightPositions(linearTime - cam2D.PathStartPosition < cam2D.PathEndPosition - linearTime ? 0 : cam2D.MixCamPath.m_PathBase.TotalNodes - 1, out leftPos, out rightPos);
            Vector3 point2DClosest = Utils.NearestPointOnLine(leftPos, rightPos, playerPos);
			float ptDistance2DClosest = Vector3.Distance(playerPos, point2DClosest);


            // Find the closest point between the zones and the circle bounds
            Vector3 boundarySphere1 = Vector3.zero;
            // With the X flag, the edges are the two faces across the zone's local right axis.
            // With Z, they are the two faces across its forward axis. With neither flag, all four
            // points stay at the world origin.
            Vector3 boundarySphere2 = Vector3.zero;
            Vector3 boundarySphere3 = Vector3.zero;
            Vector3 boundarySphere4 = Vector3.zero;
			if((blendData.BlendDirection & CameraZone3D.BLEND_DIRECTION.X) > 0) {
				boundarySphere1 = cam3D.transform.position + cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f + cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f;
				boundarySphere2 = cam3D.transform.position + cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f - cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f;
				boundarySphere3 = cam3D.transform.position - cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f + cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f;
				boundarySphere4 = cam3D.transform.position - cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f - cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f;
			} else if ((blendData.BlendDirection & CameraZone3D.BLEND_DIRECTION.Z) > 0) {
				boundarySphere1 = cam3D.transform.position + cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f + cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f;
				boundarySphere2 = cam3D.transform.position + cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f - cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f;
				boundarySphere3 = cam3D.transform.position - cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f + cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f;
				boundarySphere4 = cam3D.transform.position - cam3D.transform.forward * cam3D.transform.lossyScale.z * 0.5f - cam3D.transform.right * cam3D.transform.lossyScale.x * 0.5f;
			}

			// Of the two opposite face edges, the one nearer the player is taken as the zone
			// boundary.
			Vector3 point3DClosestNear = Utils.NearestPointOnLine(boundarySphere1, boundarySphere2, playerPos);
			Vector3 point3DClosestFar = Utils.NearestPointOnLine(boundarySphere3, boundarySphere4, playerPos);
			Vector3 point3DClosest = Vector3.Distance(playerPos, point3DClosestNear) < Vector3.Distance(playerPos, point3DClosestFar) ? point3DClosestNear : point3DClosestFar;
			float ptDistance3DClosest = Vector3.Distance(playerPos, point3DClosest);

			// AVERAGE has no case here, so such pairs, including those with no BlendZones entry,
			// leave both weights and the weight output unchanged.
			switch(blendData.Type) {
                case BLEND_TYPE.CUT:
					// The camera on the side with the larger distance receives full weight, and
					// the shared speed becomes 1.
					if(ptDistance2DClosest > ptDistance3DClosest) {
						m_GlobalMixingCamera.SetWeight(cam2D.Camera, 1, true);
					} else {
						m_GlobalMixingCamera.SetWeight(cam3D.m_Camera, 1, true);
					}
					weight = weightFor2D ? m_GlobalMixingCamera.GetWeight(cam2D.Camera) : m_GlobalMixingCamera.GetWeight(cam3D.m_Camera);

					lastZoneEnteredSpeed = 1;
					break;
				case BLEND_TYPE.LINEAR:
					// Shortest distance to closest points between zones - the inverse distance between will be the blend weight
					float totalPtDistance = ptDistance2DClosest + ptDistance3DClosest;
					// Each camera's target is the other side's share of the total distance. For
					// example, with a path distance of 1 and a zone distance of 3, the 3D camera
					// targets 0.75 and the 2D camera targets 0.25.
					float invPtDistance2DClosest = (ptDistance3DClosest) / (totalPtDistance);
					float invPtDistance3DClosest = ptDistance2DClosest / (totalPtDistance);


                    // Spline time changes slightly every frame, which can make the weighting flicker
                    // When both closest points lie in the same direction, snap fully to one of the cameras
                    Vector3 playerToClosestPoint2D = Vector3.Normalize(point2DClosest - playerPos);
                    // A positive dot product means both boundaries lie ahead of the player in
                    // roughly the same direction.
                    Vector3 playerToClosestPoint3D = Vector3.Normalize(point3DClosest - playerPos);
                    if (Vector3.Dot(playerToClosestPoint2D, playerToClosestPoint3D) > 0)
                    {
                        // In that case the shares snap to 1 and 0. The second line compares
                        // against the already snapped value, which still gives the complementary
                        // result: 0.75 becomes 1 and 0, and 0.25 becomes 0 and 1.
                        invPtDistance2DClosest = invPtDistance2DClosest > invPtDistance3DClosest ? 1 : 0;
                        invPtDistance3DClosest = invPtDistance2DClosest > invPtDistance3DClosest ? 0 : 1;
                    }

 
                    // Both weights lerp at the pair's speed, so a Speed of 0 leaves them
                    // unchanged.
                    m_GlobalMixingCamera.SetWeight(cam3D.m_Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(cam3D.m_Camera), invPtDistance2DClosest, blendData.Speed));
					m_GlobalMixingCamera.SetWeight(cam2D.Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(cam2D.Camera), invPtDistance3DClosest, blendData.Speed));
					// The weight is reported after both SetWeight calls, so it reflects this
					// frame's blend.
					weight = weightFor2D ? m_GlobalMixingCamera.GetWeight(cam2D.Camera) : m_GlobalMixingCamera.GetWeight(cam3D.m_Camera);

					lastZoneEnteredSpeed = 1;

					break;
            }
		}

	//--| 2D Functions |--------------------------------------------------

		private void ValidateActiveCameras(Transform target, EntityComponentPathFollower pathFollower) {
			// Remove any nulls
			for(int i = 0; i < m_Active3DCameraZones.Count; i++) {
				// Destroyed entries are removed here, so the loops below can dereference the list
				// items.
				if(!m_Active3DCameraZones[i]) {
					m_Active3DCameraZones.RemoveAt(i);
					continue;
				}
			}
			for(int i = 0; i < m_Active2DCameraZones.Count; i++) {
				if(!m_Active2DCameraZones[i]) {
					m_Active2DCameraZones.RemoveAt(i);
					continue;
				}
			}
			// Each known 3D zone is checked: inactive zones are dropped and faded, zones
			// containing the target are activated, and zones the target has left are removed and
			// faded.
			for(int i = 0; i < m_3DCameraZones.Count; i++) {
				if(!m_3DCameraZones[i]) {
					m_3DCameraZones.RemoveAt(i);
					continue;
				} 

				// An inactive zone is removed directly, bypassing the retain rule, and its weight
				// lerps toward 0. For example, at a speed of 0.2 the weight goes from 1 to 0.8 and
				// then 0.64.
				if(!m_3DCameraZones[i].gameObject.activeInHierarchy) {
					if(m_Active3DCameraZones.Contains(m_3DCameraZones[i])) {
						m_Active3DCameraZones.Remove(m_3DCameraZones[i]);
					}
					if(m_3DCameraZones[i].m_Camera != null) {
						m_GlobalMixingCamera.SetWeight(m_3DCameraZones[i].m_Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_3DCameraZones[i].m_Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
					}
					continue;
				} else if(m_3DCameraZones[i].IsInside(target.position, false, true)) {
					// Only a zone not already active is entered, so SetActiveCameraZone runs once
					// per entry and resets the reference zone each time.
					if(!m_Active3DCameraZones.Contains(m_3DCameraZones[i])) {
						SetActiveCameraZone(m_3DCameraZones[i], target);
					}
				} else {
					// Removal can be refused for a retained zone that is the only active one, but
					// its weight still fades.
					if(m_Active3DCameraZones.Contains(m_3DCameraZones[i])) {
						RemoveActiveCameraZone(m_3DCameraZones[i]);

						if(m_GlobalMixingCamera.GetWeight(m_3DCameraZones[i].m_Camera) > 0) {
							m_GlobalMixingCamera.SetWeight(m_3DCameraZones[i].m_Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_3DCameraZones[i].m_Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
						}
					} else if(m_GlobalMixingCamera.GetWeight(m_3DCameraZones[i].m_Camera) > 0) {
						m_GlobalMixingCamera.SetWeight(m_3DCameraZones[i].m_Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_3DCameraZones[i].m_Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
					}
				}
			}
			// For each path, the work splits by whether the follower is on it or inside its camera
			// zone, the case that makes it the active path; otherwise it may start a bridge or
			// fade its cameras out.
			for(int i = 0; i < m_2DCameraPaths.Count; i++) {
				// Remove nulls
				if(!m_2DCameraPaths[i]) {
					// A destroyed path is removed before any of its cameras are read.
					m_2DCameraPaths.RemoveAt(i);
					continue;
				}

				// Deal with inactive paths
				if(!m_2DCameraPaths[i].gameObject.activeInHierarchy) {
					// On an inactive path, every camera is removed directly and faded.
					for(int j = 0; j < m_2DCameraPaths[i].m_PathCameras.Count; j++) {
						if(m_Active2DCameraZones.Contains(m_2DCameraPaths[i].m_PathCameras[j])) {
							m_Active2DCameraZones.Remove(m_2DCameraPaths[i].m_PathCameras[j]);
						}
						m_GlobalMixingCamera.SetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
					}
					continue;
				}

                // Monitor postions along paths
                if (pathFollower && (pathFollower.IsFollowingOrJoiningPath(m_2DCameraPaths[i].m_PathBase) || pathFollower.IsInPathCameraZone(m_2DCameraPaths[i].m_PathBase, target.position)))
                {
                    // Clear any active bridges
                    ResetBridgeData(m_2DCameraPaths[i]);

					// Grab the spline time for calculations
                    float splineTime = pathFollower.GetLastPathTime();
                    // -1 means the follower has no last path time, so the closest time on this
                    // path is used.
                    if (splineTime == -1)
                    {
                        splineTime = pathFollower.GetClosestPathTime(m_2DCameraPaths[i].m_PathBase);
                    }

					// Weight cameras
                    for (int j = 0; j < m_2DCameraPaths[i].m_PathCameras.Count; j++)
                    {
                        // A segment counts as occupied only while the spline time is strictly
                        // between its start and end. With start 5 and end 10, time 5 is outside
                        // and 5.01 is inside.
                        CameraMixerPathCamera camZone = m_2DCameraPaths[i].m_PathCameras[j];

                        if(pathFollower.IsFollowingOrJoiningPath(m_2DCameraPaths[i].m_PathBase) || pathFollower.IsInPathCameraZone(m_2DCameraPaths[i].m_PathBase, target.position))
                        {
                            // Check if we are inside this waypoint
                            if(splineTime > camZone.PathStartPosition && splineTime < camZone.PathEndPosition) {

                                // Activate any perviously missed cameras
                                if(!m_Active2DCameraZones.Contains(camZone)) {
                                    // A segment the target is inside but that is not yet active is
                                    // entered now. This makes it the reference and prunes the
                                    // other segments.
                                    SetActiveCameraZone(camZone, target, pathFollower);
                                }
                                continue;
                            }
                        }


						// Deactivate cameras that are no longer active
						if(m_GlobalMixingCamera.GetWeight(camZone.Camera) > 0) {
                            // A segment the target has left keeps fading until its weight reaches
                            // 0. Only then is it removed from the active list, on a later frame.
                            m_GlobalMixingCamera.SetWeight(camZone.Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(camZone.Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
						} else if(m_Active2DCameraZones.Contains(camZone)) {
							RemoveActiveCameraZone(camZone);
						}
                    }

                    // Set the active path position as this is the walked upon path
                    m_Active2DPath = m_2DCameraPaths[i];
                } else {
					// When the target leaves the active path with no bridge running, a bridge at
					// the nearest node keeps the path active; otherwise the active path is
					// cleared.
					if(m_Active2DPath == m_2DCameraPaths[i] && !m_ActiveBridge) {
						if(!TestForBridgeBlend(m_2DCameraPaths[i], target)) {
							m_Active2DPath = null;
						}
					} else if(!m_ActiveBridge || (m_Active2DPath != m_BridgeStartPath && m_Active2DPath != m_BridgeNeighbourPath)) {
						// This covers paths that are not the active path and are not part of the
						// running bridge. Their cameras are removed and moved toward 0 at the
						// shared speed per second, instead of being lerped per frame.
						for(int j = 0; j < m_2DCameraPaths[i].m_PathCameras.Count; j++) {
							if(m_Active2DCameraZones.Contains(m_2DCameraPaths[i].m_PathCameras[j])) {
								RemoveActiveCameraZone(m_2DCameraPaths[i].m_PathCameras[j]);
							}
							if(m_GlobalMixingCamera.GetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera) > 0) {
								float weight = Mathf.MoveTowards(m_GlobalMixingCamera.GetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera), 0, (lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1) * Time.deltaTime);
								m_GlobalMixingCamera.SetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera, weight);
							}
						}
					}
				}
			}
			// A bridge started by TestForBridgeBlend is run every frame until the follower is on
			// or inside a path again, at which point ResetBridgeData clears it.
			if(m_ActiveBridge) {
				// If in bridge state but the data is corrupted
				if(m_BridgeStartCamera == null || m_BridgeNeighbourCamera == null || m_BridgeStartPath == null || m_BridgeNeighbourPath == null || m_BridgeStartNode == null || m_BridgeEndNode == null) {
					// If any bridge reference has become null, the bridge is dropped and no
					// blending is done for it this frame.
					ResetBridgeData();
					return;
				}

				BridgeBlend(target);
			}
		}


	//--| Zone Functions |------------------------------------------------


		private void SetActiveCameraZone(CameraMixerPathCamera newZone, Transform targetPos, EntityComponentPathFollower pathFollower) {
			// Order matters here: the new segment becomes the reference before RemoveUnused2DZones
			// runs. The brain's transitions are updated for it, and the retain flag is evaluated
			// with the segment already in the active list.
			m_Last2DZoneEntered = newZone;
			m_Last3DZoneEntered = null;
			m_Active2DCameraZones.Add(newZone);
			SetDefaultCamera(newZone);
			SetRetainCamera();
			RemoveUnused2DZones(targetPos, pathFollower);
		}

		/// <summary>
		/// This mirrors the 2D entry, but it prunes 3D zones the target is not inside.
		/// </summary>
		private void SetActiveCameraZone(CameraZone3D newZone, Transform targetPos) {
			m_Last3DZoneEntered = newZone;
			m_Last2DZoneEntered = null;
			m_Active3DCameraZones.Add(newZone);
			SetDefaultCamera(newZone);
			SetRetainCamera();
			RemoveUnused3DZones(targetPos);
		}

		/// <summary>
		/// pathFollower must be non-null; its only caller is inside the branch that already checked
		/// it. Cameras are removed and faded when their path is neither followed nor containing the
		/// target, or when the spline time is not strictly inside the segment.
		/// </summary>
		private void RemoveUnused2DZones(Transform targetPos, EntityComponentPathFollower pathFollower) {
			PurgeNull2DCameraPaths();
			for(int i = 0; i < m_2DCameraPaths.Count; i++) {
				// Grab the spline time for calculations
				float splineTime = pathFollower.GetLastPathTime();
				// The fallback time is taken per path, so each path is judged by the closest point
				// on its own spline.
				if(splineTime == -1) {
					splineTime = pathFollower.GetClosestPathTime(m_2DCameraPaths[i].m_PathBase);
				}

				for(int j = 0; j < m_2DCameraPaths[i].m_PathCameras.Count; j++) {
					CameraMixerPathCamera camZone = m_2DCameraPaths[i].m_PathCameras[j];

					// Deactivate cameras off the path or outside their waypoint
					if((!pathFollower.IsFollowingOrJoiningPath(m_2DCameraPaths[i].m_PathBase) && !pathFollower.IsInPathCameraZone(m_2DCameraPaths[i].m_PathBase, targetPos.position)) || !(splineTime > camZone.PathStartPosition && splineTime < camZone.PathEndPosition)) {
						if(m_Active2DCameraZones.Contains(m_2DCameraPaths[i].m_PathCameras[j])) {
							RemoveActiveCameraZone(m_2DCameraPaths[i].m_PathCameras[j]);
						}
						if(m_GlobalMixingCamera.GetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera) > 0) {
							m_GlobalMixingCamera.SetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_2DCameraPaths[i].m_PathCameras[j].Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
						}
					}
				}
			}
		}

		private void RemoveUnused3DZones(Transform targetPos) {
			// Null zones are purged first because the loop below calls IsInside on each entry.
			PurgeNull3DCameraZones();
			for(int i = 0; i < m_3DCameraZones.Count; i++) {
				if(!m_3DCameraZones[i].IsInside(targetPos.position, false, true)) {
					if(m_Active3DCameraZones.Contains(m_3DCameraZones[i])) {
						RemoveActiveCameraZone(m_3DCameraZones[i]);
					}
					if(m_GlobalMixingCamera.GetWeight(m_3DCameraZones[i].m_Camera) > 0) {
						m_GlobalMixingCamera.SetWeight(m_3DCameraZones[i].m_Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_3DCameraZones[i].m_Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
					}
				}
			}
		}

		/// <summary>
		/// The reference zone is marked retained if its BlendData for any other active zone asks
		/// for it. It stops at the first match, and this method only ever sets the flag to true.
		/// </summary>
		private void SetRetainCamera() {
			if(m_Last3DZoneEntered) {
				for(int i = 0; i < m_Active3DCameraZones.Count; i++) {
					if(m_Active3DCameraZones[i] == null) { continue; }
					if(m_Last3DZoneEntered == m_Active3DCameraZones[i]) { continue; }

					BlendData bd;
					m_Last3DZoneEntered.BlendZones.TryGetValue(m_Active3DCameraZones[i].GUID, out bd);
					if(bd.RetainCamera) {
						m_Last3DZoneEntered.m_RetainCamera = true;
						return;
					}
				}
				for(int i = 0; i < m_Active2DCameraZones.Count; i++) {
					if(m_Active2DCameraZones[i] == null) { continue; }

					BlendData bd;
					m_Last3DZoneEntered.BlendZones.TryGetValue(m_Active2DCameraZones[i].GUID, out bd);
					if(bd.RetainCamera) {
						m_Last3DZoneEntered.m_RetainCamera = true;
						return;
					}
				}
				// A 3D reference returns here, so the 2D checks below run only when no 3D zone is
				// the reference.
				return;
			}

			if(m_Last2DZoneEntered) {
				for(int i = 0; i < m_Active3DCameraZones.Count; i++) {
					if(m_Active3DCameraZones[i] == null) { continue; }

					BlendData bd;
					m_Last2DZoneEntered.BlendZones.TryGetValue(m_Active3DCameraZones[i].GUID, out bd);
					if(bd.RetainCamera) {
						m_Last2DZoneEntered.RetainCamera = true;
						return;
					}
				}
				for(int i = 0; i < m_Active2DCameraZones.Count; i++) {
					if(m_Active2DCameraZones[i] == null) { continue; }
					if(m_Last2DZoneEntered == m_Active2DCameraZones[i]) { continue; }

					BlendData bd;
					m_Last2DZoneEntered.BlendZones.TryGetValue(m_Active2DCameraZones[i].GUID, out bd);
					if(bd.RetainCamera) {
						m_Last2DZoneEntered.RetainCamera = true;
						return;
					}
				}
			}
		}

		/// <summary>
		/// A zone that overrides the default transition supplies its own in and out blends; other
		/// zones use the defaults cached in Update.
		/// </summary>
		private void SetDefaultCamera(CameraMixerPathCamera zone) {
			if(zone.m_OverrideDefaultCameraTransition) {
				SetDefaultCamera(zone.m_CamZoneInStyle, zone.m_CamInTime, zone.m_CamZoneOutStyle, zone.m_CamZoneOutTime);
				return;
			}
			SetDefaultCamera(m_DefaultCamZoneInStyle, m_DefaultCamInTime, m_DefaultCamZoneOutStyle, m_DefaultCamZoneOutTime);
		}

		private void SetDefaultCamera(CameraZone3D zone) {
			if(zone.m_OverrideDefaultCameraTransition) {
				SetDefaultCamera(zone.m_CamZoneInStyle, zone.m_CamInTime, zone.m_CamZoneOutStyle, zone.m_CamZoneOutTime);
				return;
			}
			SetDefaultCamera(m_DefaultCamZoneInStyle, m_DefaultCamInTime, m_DefaultCamZoneOutStyle, m_DefaultCamZoneOutTime);
		}

		/// <summary>
		/// The out style and time go on the mixer-to-default blend, and the in style and time go on
		/// the default-to-mixer blend. Both are written into brain 0's custom blend asset.
		/// </summary>
		private void SetDefaultCamera(CinemachineBlendDefinition.Style camZoneInStyle, float camZoneInTime, CinemachineBlendDefinition.Style camZoneOutStyle, float camZoneOutTime) {
			var blendSettings = CinemachineCore.Instance.GetActiveBrain(0).m_CustomBlends;
			// Without a custom blend asset there is nothing to update.
			if(blendSettings == null) { return; }

			for(int i = 0; i < blendSettings.m_CustomBlends.Length; i++) {
				if(string.Equals(blendSettings.m_CustomBlends[i].m_From, m_GlobalCameraName) && string.Equals(blendSettings.m_CustomBlends[i].m_To, m_DefaultCameraName)) {
					blendSettings.m_CustomBlends[i].m_Blend.m_Style = camZoneOutStyle;
					blendSettings.m_CustomBlends[i].m_Blend.m_Time = camZoneOutTime;
				} else if(string.Equals(blendSettings.m_CustomBlends[i].m_From, m_DefaultCameraName) && string.Equals(blendSettings.m_CustomBlends[i].m_To, m_GlobalCameraName)) {
					blendSettings.m_CustomBlends[i].m_Blend.m_Style = camZoneInStyle;
					blendSettings.m_CustomBlends[i].m_Blend.m_Time = camZoneInTime;
				}
			}
		}

		private bool RemoveActiveCameraZone(CameraMixerPathCamera zoneRemoved) {
			// Keep a retained zone when it is the only one left
			if(zoneRemoved.RetainCamera && m_Active2DCameraZones.Count == 1 && m_Active3DCameraZones.Count == 0) {
				// A retained segment that is the only active zone is kept, and false is returned.
				// Its weight is then held by the single-camera case in UpdateCameraWeighting.
				return false;
			}

			m_Active2DCameraZones.Remove(zoneRemoved);
			// If the reference was removed, the first remaining segment becomes the new reference,
			// or else the first 3D zone. For example, if retained segment A is removed while 3D
			// zone B is active, A goes and B becomes the reference.
			if(m_Last2DZoneEntered == zoneRemoved) {
				m_Last2DZoneEntered = null;
				if(m_Active2DCameraZones.Count > 0) {
					m_Last2DZoneEntered = m_Active2DCameraZones[0];
				} else if(m_Active3DCameraZones.Count > 0) {
					m_Last3DZoneEntered = m_Active3DCameraZones[0];
				}
			}
			return true;
		}

		private void RemoveActiveCameraZone(CameraZone3D zoneRemoved) {
			// Keep a retained zone when it is the only one left
			if(zoneRemoved.m_RetainCamera && m_Active3DCameraZones.Count == 1 && m_Active2DCameraZones.Count == 0) {
				// A retained 3D zone that is the only active zone stays, and the rule matches the
				// 2D overload.
				return;
			}

			m_Active3DCameraZones.Remove(zoneRemoved);
			if(m_Last3DZoneEntered == zoneRemoved) {
				m_Last3DZoneEntered = null;
				if(m_Active3DCameraZones.Count > 0) {
					m_Last3DZoneEntered = m_Active3DCameraZones[0];
				} else if(m_Active2DCameraZones.Count > 0) {
					m_Last2DZoneEntered = m_Active2DCameraZones[0];
				}
			}
		}

		/// <summary>
		/// This finds the point on a zone's boundary along one axis (0 for X, 1 for Y, 2 for Z)
		/// that faces neighbourZone, and the player's distance to it. It returns the face that
		/// crosses or lies inside the neighbour; when neither face does, it falls back to the
		/// second face.
		/// </summary>
		private void CalculateLinearWeightingInDir(Vector3 playerPos, Transform zone, Transform neighbourZone, int direction, out Vector3 closestBoundary, out float playerDistanceToClosestBoundary, bool ignoreY = false) {
			// ignore y-axis
			if(ignoreY) {
				// With ignoreY set, the player is moved to the zone's centre height, so the
				// distance is measured in the horizontal plane only.
				playerPos.y = zone.transform.position.y;
			}

			// Calculate the verticies of the sides of the cuboid
			Vector3 boundaryPointA = Vector3.zero;
			Vector3 boundaryPointB = Vector3.zero;
			Vector3 boundaryPointC = Vector3.zero;
			Vector3 boundaryPointD = Vector3.zero;

			// For axis 0, the edges A–B and C–D run along forward on the +right and −right faces.
			// For axis 2 they run along right on the +forward and −forward faces.
			if(direction == 0) {
				boundaryPointA = zone.transform.position + zone.transform.right * zone.transform.lossyScale.x * 0.5f + zone.transform.forward * zone.transform.lossyScale.z * 0.5f;
				boundaryPointB = zone.transform.position + zone.transform.right * zone.transform.lossyScale.x * 0.5f - zone.transform.forward * zone.transform.lossyScale.z * 0.5f;
				boundaryPointC = zone.transform.position - zone.transform.right * zone.transform.lossyScale.x * 0.5f + zone.transform.forward * zone.transform.lossyScale.z * 0.5f;
				boundaryPointD = zone.transform.position - zone.transform.right * zone.transform.lossyScale.x * 0.5f - zone.transform.forward * zone.transform.lossyScale.z * 0.5f;
			} else if(direction == 1) {
				boundaryPointA = zone.transform.position + zone.transform.up * zone.transform.lossyScale.y * 0.5f;
				boundaryPointB = zone.transform.position - zone.transform.up * zone.transform.lossyScale.y * 0.5f;
			} else if(direction == 2) {
                boundaryPointA = zone.transform.position + zone.transform.forward * zone.transform.lossyScale.z * 0.5f + zone.transform.right * zone.transform.lossyScale.x * 0.5f;
                boundaryPointB = zone.transform.position + zone.transform.forward * zone.transform.lossyScale.z * 0.5f - zone.transform.right * zone.transform.lossyScale.x * 0.5f;
                boundaryPointC = zone.transform.position - zone.transform.forward * zone.transform.lossyScale.z * 0.5f + zone.transform.right * zone.transform.lossyScale.x * 0.5f;
                boundaryPointD = zone.transform.position - zone.transform.forward * zone.transform.lossyScale.z * 0.5f - zone.transform.right * zone.transform.lossyScale.x * 0.5f;
            }

            // Special case for blending on the Y axis
            if (direction == 1) {
				// On the Y axis, the top and bottom face centres are the candidates, and the
				// distance is measured along world Y only.
				Vector3 boundaryPointTop = zone.transform.position + zone.transform.up * zone.transform.lossyScale.y * 0.5f;
                Vector3 boundaryPointBtm = zone.transform.position - zone.transform.up * zone.transform.lossyScale.y * 0.5f;
                float boundaryMinTop = boundaryPointTop.y < boundaryPointBtm.y ? boundaryPointTop.y : boundaryPointBtm.y;
                float boundaryMaxTop = boundaryPointTop.y > boundaryPointBtm.y ? boundaryPointTop.y : boundaryPointBtm.y;
                float boundaryMinPlayer = boundaryPointA.y < boundaryPointB.y ? boundaryPointA.y : boundaryPointB.y;
                float boundaryMaxPlayer = boundaryPointA.y > boundaryPointB.y ? boundaryPointA.y : boundaryPointB.y;

				bool earlyEntryIntoY = true;
				bool earlyExitFromY = true;

				if(boundaryMinPlayer < boundaryMinTop) { earlyEntryIntoY = false; }
				if(boundaryMaxPlayer > boundaryMaxTop) { earlyExitFromY = false; }

				// This returns whichever of the top and bottom points is vertically nearer to the
				// player.
				if(earlyEntryIntoY && earlyExitFromY) {
                    playerDistanceToClosestBoundary = Mathf.Abs(boundaryPointA.y - playerPos.y) < Mathf.Abs(boundaryPointB.y - playerPos.y) ? Mathf.Abs(boundaryPointA.y - playerPos.y) : Mathf.Abs(boundaryPointB.y - playerPos.y);
                    closestBoundary = Mathf.Abs(boundaryPointA.y - playerPos.y) < Mathf.Abs(boundaryPointB.y - playerPos.y) ? boundaryPointA : boundaryPointB;
                    return;
                } else if(earlyEntryIntoY) {
                    closestBoundary = boundaryPointA;
                    playerDistanceToClosestBoundary = Mathf.Abs(boundaryPointA.y - playerPos.y);
                    return;
                } else {
                    closestBoundary = boundaryPointB;
                    playerDistanceToClosestBoundary = Mathf.Abs(boundaryPointB.y - playerPos.y);
                    return;
                }
            }

            // Calculate the verticies of the sides of the adjacent cuboid
            bool intersection1 = false;
            bool intersection2 = false;

            // The neighbour's edges run crosswise to this zone's, so a face of this zone that
            // reaches into the neighbour crosses them.
            Vector3 neighbourPointA = Vector3.zero;
            Vector3 neighbourPointB = Vector3.zero;
            Vector3 neighbourPointC = Vector3.zero;
            Vector3 neighbourPointD = Vector3.zero;

            if(direction == 0) {
                neighbourPointA = neighbourZone.transform.position + neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f + neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f;
                neighbourPointB = neighbourZone.transform.position + neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f - neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f;
                neighbourPointC = neighbourZone.transform.position - neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f + neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f;
                neighbourPointD = neighbourZone.transform.position - neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f - neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f;
            } else if(direction == 2) {
                neighbourPointA = neighbourZone.transform.position + neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f + neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f;
				neighbourPointB = neighbourZone.transform.position + neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f - neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f;
				neighbourPointC = neighbourZone.transform.position - neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f + neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f;
				neighbourPointD = neighbourZone.transform.position - neighbourZone.transform.right * neighbourZone.transform.lossyScale.x * 0.5f - neighbourZone.transform.forward * neighbourZone.transform.lossyScale.z * 0.5f;
            }

            Vector3 intersect = Vector3.zero;
            // A face counts as touching the neighbour if its edge crosses either neighbour edge,
            // or if either of its end points lies inside the neighbour's oriented box.
            intersection1 = Utils.FixedSizeLineIntersection(boundaryPointA, boundaryPointB, neighbourPointA, neighbourPointB, ref intersect, true, true) || Utils.FixedSizeLineIntersection(boundaryPointA, boundaryPointB, neighbourPointC, neighbourPointD, ref intersect, true, true) || Utils.PointInOBB(boundaryPointA, neighbourZone) || Utils.PointInOBB(boundaryPointB, neighbourZone);
	        intersection2 = Utils.FixedSizeLineIntersection(boundaryPointC, boundaryPointD, neighbourPointA, neighbourPointB, ref intersect, true, true) || Utils.FixedSizeLineIntersection(boundaryPointC, boundaryPointD, neighbourPointC, neighbourPointD, ref intersect, true, true) || Utils.PointInOBB(boundaryPointC, neighbourZone) || Utils.PointInOBB(boundaryPointD, neighbourZone);

			// Find the point that lies within the newly limited bounds and the distance from the player to it for inverse blend weighting
			Vector3 point1 = Utils.NearestPointOnLine(boundaryPointA, boundaryPointB, playerPos);
			// Nearest points are found on both faces. Which one is kept depends on the
			// intersection results.
			Vector3 point2 = Utils.NearestPointOnLine(boundaryPointC, boundaryPointD, playerPos);

			// When both faces touch the neighbour, the one nearer the player wins; when only the
			// first does, it is used; otherwise the second face is used.
			if(intersection1 && intersection2) {
				closestBoundary = Vector3.Distance(playerPos, point1) < Vector3.Distance(playerPos, point2) ? point1 : point2;
			} else if(intersection1) {
				closestBoundary = point1;
			} else {
				closestBoundary = point2;
			}
			playerDistanceToClosestBoundary = Vector3.Distance(playerPos, closestBoundary);
		}

		/// <summary>
		/// This returns the camera's rank by descending mixer weight, with 0 as the heaviest, or -1
		/// when its weight is 0.01 or less. For example, with weights A 0.7, B 0.2 and C 0.1, B
		/// gives 1.
		/// </summary>
		public int GetCameraWeightedIndex(CinemachineVirtualCameraBase cam) {
			KeyValuePair<CinemachineVirtualCameraBase, float> vcam = new KeyValuePair<CinemachineVirtualCameraBase, float>();

			if(m_GlobalMixingCamera.GetWeight(cam) > 0.01f) {
				m_OrderedCameraWeights.Clear();
				foreach(KeyValuePair<CinemachineVirtualCameraBase, float> pair in m_GlobalMixingCamera.m_CameraWeights) {
					m_OrderedCameraWeights.Add(pair);
					if(pair.Key == cam) {
						vcam = pair;
					}
					}
				// Sorting ascending and then reversing gives descending order. List.Sort is not
				// stable, so equal weights can come back in either order.
				m_OrderedCameraWeights.Sort((weight1, weight2) => weight1.Value.CompareTo(weight2.Value));
				m_OrderedCameraWeights.Reverse();

				// IndexOf compares the key and value pair, so the pair captured during the copy is
				// found at its sorted position.
				return m_OrderedCameraWeights.IndexOf(vcam);
			}
			return -1;
		}

		/// <summary>
		/// This uses the same ordering as GetCameraWeightedIndex. An index outside the mixer's
		/// camera count throws ArgumentOutOfRangeException.
		/// </summary>
		public CinemachineVirtualCameraBase GetCameraAtWeightedIndex(int index) {
			m_OrderedCameraWeights.Clear();
			foreach(KeyValuePair<CinemachineVirtualCameraBase, float> pair in m_GlobalMixingCamera.m_CameraWeights) {
				m_OrderedCameraWeights.Add(pair);
			}
			m_OrderedCameraWeights.Sort((weight1, weight2) => weight1.Value.CompareTo(weight2.Value));
			m_OrderedCameraWeights.Reverse();

			return m_OrderedCameraWeights[index].Key;
		}

		public int TotalActiveCameras() {
			return m_Active3DCameraZones.Count + m_Active2DCameraZones.Count;
		}


	//--| 3D Functions |--------------------------------------------------


		private bool TestForBridgeBlend(CameraMixerPath camPath, Transform targetPos) {
			// The bridge check uses the path node nearest the target, and nodeIndex receives that
			// node's index.
			int nodeIndex = 0;
			PathNode startNode = camPath.m_PathBase.FindClosestNode(targetPos.position, ref nodeIndex);
			// The first bridge entry for that node with an existing neighbour path wins, and later
			// entries are not examined.
			for(int j = 0; j < camPath.m_BridgeData.Count; j++) {
				if(camPath.m_BridgeData[j].LocalNodeIndex == nodeIndex) {
					CameraMixerPath.BridgeData bridgeData = camPath.m_BridgeData[j];
					CameraMixerPath neighbPath = bridgeData.GetNeighbourPath();
					if(neighbPath) {
						PathNode endNode = neighbPath.m_PathBase.GetNodeWrapped(bridgeData.NeighbourNodeIndex);

						// This records both paths, their nodes, the active camera on each path at
						// those nodes, and the bridge's blend type and speed.
						m_ActiveBridge = true;
						m_BridgeStartCamera = camPath.GetActivePathCameraForNode(startNode);
						m_BridgeNeighbourCamera = neighbPath.GetActivePathCameraForNode(endNode);
						m_BridgeStartNode = startNode;
						m_BridgeEndNode = endNode;
						m_BridgeStartPath = camPath;
						m_BridgeNeighbourPath = neighbPath;
						m_BridgeBlendType = bridgeData.BlendType;
						m_BridgeBlendSpeed = bridgeData.BlendSpeed;

						// If either camera cannot be found, the bridge is switched off again. The
						// method still returns true, so the active path is kept.
						if(m_BridgeStartCamera == null || m_BridgeNeighbourCamera == null) {
							m_ActiveBridge = false;
						}
						// The flag lets the first LINEAR BridgeBlend snap weights.
						m_InitialBridgeSet = true;

						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// This runs a bridge between two path cameras. It keeps both cameras active, fades out the
		/// start path's other cameras, and replaces each node's crossing line with one bent toward
		/// the other path where needed. It then weights the two cameras by the flattened target's
		/// distance to those lines, using the bridge's blend type.
		/// </summary>
		private void BridgeBlend(Transform targetPos) {
			// Both bridge cameras are added directly to the active list, so the mixer stays
			// requested while the target is between paths.
			if(!m_Active2DCameraZones.Contains(m_BridgeStartCamera)) {
				m_Active2DCameraZones.Add(m_BridgeStartCamera);
			}
			if(!m_Active2DCameraZones.Contains(m_BridgeNeighbourCamera)) {
				m_Active2DCameraZones.Add(m_BridgeNeighbourCamera);
			}
			for(int i = 0; i < m_BridgeStartPath.m_PathCameras.Count; i++) {
				if(m_BridgeStartPath.m_PathCameras[i] != m_BridgeStartCamera && m_BridgeStartPath.m_PathCameras[i] != m_BridgeNeighbourCamera) {
					if(m_Active2DCameraZones.Contains(m_BridgeStartPath.m_PathCameras[i])) {
						RemoveActiveCameraZone(m_BridgeStartPath.m_PathCameras[i]);
					}
					if(m_GlobalMixingCamera.GetWeight(m_BridgeStartPath.m_PathCameras[i].Camera) > 0) {
						m_GlobalMixingCamera.SetWeight(m_BridgeStartPath.m_PathCameras[i].Camera, Mathf.Lerp(m_GlobalMixingCamera.GetWeight(m_BridgeStartPath.m_PathCameras[i].Camera), 0, lastZoneEnteredSpeed != 0 ? lastZoneEnteredSpeed : 1));
					}
				}
			}

			// The bridge speed becomes the shared rate, so the LINEAR MoveTowards below changes
			// weights by that amount per second.
			lastZoneEnteredSpeed = m_BridgeBlendSpeed;


			// The node indices are needed to detect end nodes, which are never bent.
			int thisIndex = m_BridgeStartPath.m_PathBase.HelperFindNodeIndex(m_BridgeStartNode);
			int otherIndex = m_BridgeNeighbourPath.m_PathBase.HelperFindNodeIndex(m_BridgeEndNode);
			Vector3 thisLeft;
			Vector3 thisRight;
			m_BridgeStartPath.m_PathBase.GetPathNodeLeftRightPositions(m_BridgeStartPath.m_PathBase.HelperFindNodeIndex(m_BridgeStartNode), out thisLeft, out thisRight);
			Vector3 otherLeft;
			Vector3 otherRight;
			m_BridgeNeighbourPath.m_PathBase.GetPathNodeLeftRightPositions(m_BridgeNeighbourPath.m_PathBase.HelperFindNodeIndex(m_BridgeEndNode), out otherLeft, out otherRight);

			// Bend the paths to allow blending to exchange over
			Vector3 pathPtThis = m_BridgeStartNode.preferedPosition;
			// All points are flattened to y = 0, so the bridge is judged in the horizontal plane.
			pathPtThis.y = 0;
			Vector3 pathPtOther = m_BridgeEndNode.preferedPosition;
			pathPtOther.y = 0;
			thisLeft.y = 0;
			thisRight.y = 0;
			otherLeft.y = 0;
			otherRight.y = 0;

			// An interior node's crossing line is replaced when it is within 60 degrees of the
			// direction to the other node, that is when the absolute dot product exceeds 0.5.
			if(thisIndex != 0 && thisIndex != m_BridgeStartPath.m_PathBase.TotalNodes - 1 && Mathf.Abs(Vector3.Dot(Vector3.Normalize(thisRight - thisLeft), Vector3.Normalize(pathPtOther - pathPtThis))) > 0.5f) {
				Vector3 vecLeft = Vector3.Normalize(thisLeft - pathPtThis);
				Vector3 vecRight = Vector3.Normalize(thisRight - pathPtThis);
				Vector3 vecOther = Vector3.Normalize(pathPtOther - pathPtThis);
				// The side of the node that faces the other node is chosen, and the new line is
				// centred bendTowardPathDistance along that side.
				Vector3 closestVec = Vector3.Dot(vecLeft, vecOther) > Vector3.Dot(vecRight, vecOther) ? vecLeft : vecRight;
				Vector3 bendPoint = pathPtThis + closestVec * m_BridgeStartPath.m_PathBase.bendTowardPathDistance;
				// This rotates the side direction 90 degrees in the XZ plane, so the new line runs
				// across it with a half-length of bendTowardPathDistance.
				Vector3 vecPerp = new Vector3(-closestVec.z, 0, closestVec.x);
				thisLeft = bendPoint + vecPerp * m_BridgeStartPath.m_PathBase.bendTowardPathDistance;
				thisRight = bendPoint + (-vecPerp * m_BridgeStartPath.m_PathBase.bendTowardPathDistance);
			}

			// The neighbour's node gets the same treatment, aimed back toward the start node.
			if(otherIndex != 0 && otherIndex != m_BridgeNeighbourPath.m_PathBase.TotalNodes - 1 && Mathf.Abs(Vector3.Dot(Vector3.Normalize(otherLeft - otherRight), Vector3.Normalize(pathPtThis - pathPtOther))) > 0.5f) {
				Vector3 vecLeft = Vector3.Normalize(otherLeft - pathPtOther);
				Vector3 vecRight = Vector3.Normalize(otherRight - pathPtOther);
				Vector3 vecOther = Vector3.Normalize(pathPtThis - pathPtOther);
				Vector3 closestVec = Vector3.Dot(vecLeft, vecOther) > Vector3.Dot(vecRight, vecOther) ? vecLeft : vecRight;
				Vector3 bendPoint = pathPtOther + closestVec * m_BridgeNeighbourPath.m_PathBase.bendTowardPathDistance;
				Vector3 vecPerp = new Vector3(-closestVec.z, 0, closestVec.x);
				otherLeft = bendPoint + vecPerp * m_BridgeNeighbourPath.m_PathBase.bendTowardPathDistance;
				otherRight = bendPoint + (-vecPerp * m_BridgeNeighbourPath.m_PathBase.bendTowardPathDistance);
			}

			// Since paths may have changed, grab new center points for cameras to mimic
			Vector3 targetPosCpy = targetPos.position;
			targetPosCpy.y = 0;

			// Each distance is taken to the nearest point on that node's possibly bent line.
			Vector3 nearClosestToThis = Utils.NearestPointOnLine(thisLeft, thisRight, targetPosCpy);
			Vector3 nearClosestToOther = Utils.NearestPointOnLine(otherLeft, otherRight, targetPosCpy);

			// Calculate distance between the target node and cameras
			Vector3 targetToThis = Vector3.Normalize(nearClosestToThis - targetPosCpy);
			Vector3 targetToOther = Vector3.Normalize(nearClosestToOther - targetPosCpy);
			Vector3 thisToOtherVec = Vector3.Normalize(nearClosestToOther - nearClosestToThis);
			float thisDistance = Vector3.Distance(targetPosCpy, nearClosestToThis);
			float otherDistance = Vector3.Distance(targetPosCpy, nearClosestToOther);
			// If the direction to a line points the same way as the direction from that line
			// across the bridge, the target lies on the outer side of that line and its distance
			// becomes 0. For example, with the lines at x = 0 and x = 10, a target at x = -2 gets
			// thisDistance 0.
			if(Vector3.Dot(targetToThis, thisToOtherVec) > 0) {
				thisDistance = 0;
			}
			if(Vector3.Dot(targetToOther, -thisToOtherVec) > 0) {
				otherDistance = 0;
			}
			// With the target between the lines, for example at x = 3, the distances are 3 and 7
			// out of a total of 10.
			float totalDistance = thisDistance + otherDistance;

			switch(m_BridgeBlendType) {
				case BLEND_TYPE.LINEAR:
					// Each camera moves toward 1 minus its share of the distance. In the example,
					// the start camera targets 0.7 and the neighbour targets 0.3, and both move by
					// at most the bridge speed per second.
					float weightThis = Mathf.MoveTowards(m_GlobalMixingCamera.GetWeight(m_BridgeStartCamera.Camera), 1 - (thisDistance / totalDistance), lastZoneEnteredSpeed * Time.deltaTime);
					float weightOther = Mathf.MoveTowards(m_GlobalMixingCamera.GetWeight(m_BridgeNeighbourCamera.Camera), 1 - (otherDistance / totalDistance), lastZoneEnteredSpeed * Time.deltaTime);
					m_GlobalMixingCamera.SetWeight(m_BridgeStartCamera.Camera, weightThis);
					m_GlobalMixingCamera.SetWeight(m_BridgeNeighbourCamera.Camera, weightOther);
					// Only on the first frame, a target already beyond one line snaps that side's
					// camera to 1 and the other to 0.
					if(m_InitialBridgeSet) {
						if(thisDistance == 0) {
							m_GlobalMixingCamera.SetWeight(m_BridgeStartCamera.Camera, 1);
							m_GlobalMixingCamera.SetWeight(m_BridgeNeighbourCamera.Camera, 0);
						} else if(otherDistance == 0) {
							m_GlobalMixingCamera.SetWeight(m_BridgeStartCamera.Camera, 0);
							m_GlobalMixingCamera.SetWeight(m_BridgeNeighbourCamera.Camera, 1);
						}
						m_InitialBridgeSet = false;
					}
					break;
				// CUT gives full weight to the camera whose line is nearer; a tie keeps the start
				// camera.
				case BLEND_TYPE.CUT:
					if(thisDistance > otherDistance) {
						m_GlobalMixingCamera.SetWeight(m_BridgeNeighbourCamera.Camera, 1);
						m_GlobalMixingCamera.SetWeight(m_BridgeStartCamera.Camera, 0);
					} else {
						m_GlobalMixingCamera.SetWeight(m_BridgeNeighbourCamera.Camera, 0);
						m_GlobalMixingCamera.SetWeight(m_BridgeStartCamera.Camera, 1);
					}
					break;
				// AVERAGE splits the weight evenly between the two cameras, whatever the target's
				// position.
				case BLEND_TYPE.AVERAGE:
					m_GlobalMixingCamera.SetWeight(m_BridgeStartCamera.Camera, 0.5f);
					m_GlobalMixingCamera.SetWeight(m_BridgeNeighbourCamera.Camera, 0.5f);
					break;
			}
		}


	//--| Mixer Public Script |-------------------------------------------


		public static List<CinemachineVirtualCamera> GetActiveCameras() {
            // This rebuilds the shared list with the 3D zone cameras first and then the path
            // cameras. Callers get this same list, which the next call rebuilds.
            m_ActiveVCams.Clear();
            for(int i = 0; i < m_Active3DCameraZones.Count; i++) {
                m_ActiveVCams.Add(m_Active3DCameraZones[i].m_Camera);
            }
            for(int i = 0; i < m_Active2DCameraZones.Count; i++) {
                m_ActiveVCams.Add(m_Active2DCameraZones[i].Camera);
            }

            return m_ActiveVCams;
		}

		/// <summary>
		/// The active list is rebuilt before the lookup, so the result matches the current zone
		/// lists.
		/// </summary>
		public static bool IsCameraActive(CinemachineVirtualCamera vCam) {
			GetActiveCameras();
			return m_ActiveVCams.Contains(vCam);
		}

		/// <summary>
		/// This runs the clearing pass only while clearVCamDampValues is set. One frame caches and
		/// zeros the damping. The next frame sees cachedValues, ends the pass and resets the flag.
		/// If no camera was active on a frame, the pass repeats the next frame.
		/// </summary>
		public void UpdateDampeningValues() {
            // if clear, script will clear 2nd pass
            if (clearVCamDampValues)
            {
                // Values were cached on a previous pass, so stop clearing
                if (cachedValues)
                {
                    clearVCamDampValues = false;
                    cachedValues = false;
                    return;
                }

                // Get helper to find active zone
                GetActiveCameras();

                // Iterate through all valid cameras within the zone
                for (int i = 0; i < m_ActiveVCams.Count; i++)
                {
                    // Only one set of xDamp, yDamp and zDamp is kept, and each call toggles
                    // prevValueCached. With several active cameras in one pass, every second call
                    // restores rather than clears.
                    CacheClearDampening(m_ActiveVCams[i]);
                    cachedValues = true;
                }
            }
        }

        /// <summary>
        /// The first call stores and zeros the camera's transposer damping. The following call,
        /// with values already cached, restores them into that call's camera. A camera without a
        /// transposer still toggles the flag.
        /// </summary>
        public void CacheClearDampening(CinemachineVirtualCamera vCam)
        {
            var cinChild = vCam.GetCinemachineComponent<CinemachineTransposer>();

            if (!prevValueCached)
            {
                if (cinChild)
                {
                    // Cache dampen values
                    xDamp = cinChild.m_XDamping;
                    yDamp = cinChild.m_YDamping;
                    zDamp = cinChild.m_ZDamping;

                    // Clear dampen values
                    cinChild.m_XDamping = 0;
                    cinChild.m_YDamping = 0;
                    cinChild.m_ZDamping = 0;
                }

                prevValueCached = true;
                return;
            }

            // Check if previous handling performed, and has not been reset
            if (prevValueCached)
            {
                ResetDampening(vCam);
            }
        }

        /// <summary>
        /// This writes the cached damping back only while prevValueCached is set, then clears the
        /// flag.
        /// </summary>
        public void ResetDampening(CinemachineVirtualCamera vCam)
        {
            var cinChild = vCam.GetCinemachineComponent<CinemachineTransposer>();
            if (prevValueCached)
            {
                if (cinChild)
                {

                    cinChild.m_XDamping = xDamp;
                    cinChild.m_YDamping = yDamp;
                    cinChild.m_ZDamping = zDamp;
                }

                prevValueCached = false;
            }
        }

        /// <summary>
        /// Edits in the editor outside play mode rescan all scenes, so the mixer's weight list
        /// drops cameras that no zone or path owns.
        /// </summary>
        private void OnValidate() {
			if(!Application.isPlaying) {
				ValidateSceneCameras();
			}
		}

		/// <summary>
		/// This override removes itself from CinemachineCore.GetBlendOverride on its first call and
		/// returns an instant cut, so only the next blend is affected.
		/// </summary>
		private CinemachineBlendDefinition InitialBlendOverride(ICinemachineCamera fromVcam, ICinemachineCamera toVcam, CinemachineBlendDefinition defaultBlend, MonoBehaviour owner) {
			CinemachineCore.GetBlendOverride -= InitialBlendOverride;
			return new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0);
		}

		/// <summary>
		/// This sets the flag around the call so ValidateSceneCameras merges only this scene's
		/// zones and paths, then restores it so later calls do a full scan.
		/// </summary>
		public void ValidateSceneCamerasOnSceneLoad(Scene scene) {
			sceneJustLoadedValid = true;
			sceneJustLoaded = scene;
			ValidateSceneCameras();
			sceneJustLoadedValid = false;
		}

		/// <summary>
		/// The loop walks from the end, so RemoveAt never shifts an entry not yet visited. With a
		/// count of 3 the indices visited are 2, 1 and 0. Unity's == null also matches destroyed
		/// objects.
		/// </summary>
		private int PurgeNull3DCameraZones() {
			int max = m_3DCameraZones.Count;
			int purgeCount = 0;
			for(int i = 0; i < max; i++) {
				int ind = max - i - 1;
				if(m_3DCameraZones[ind] == null) {
					m_3DCameraZones.RemoveAt(ind);
					purgeCount++;
				}
			}
			if(HelperEditorSettings.DebugShowCameraDebug && purgeCount > 0) { DebugManager.PostMessage("Purged x" + purgeCount + " NULL m_3DCameraZones"); }
			return purgeCount;
		}

		/// <summary>
		/// This uses the same backward purge for paths, and it returns the number removed.
		/// </summary>
		private int PurgeNull2DCameraPaths() {
			int max = m_2DCameraPaths.Count;
			int purgeCount = 0;
			for(int i = 0; i < max; i++) {
				int ind = max - i - 1;
				if(m_2DCameraPaths[ind] == null) {
					m_2DCameraPaths.RemoveAt(ind);
					purgeCount++;
				}
			}
			if(HelperEditorSettings.DebugShowCameraDebug && purgeCount > 0) { DebugManager.PostMessage("Purged x" + purgeCount + " NULL m_2DCameraPaths"); }
			return purgeCount;
		}

		/// <summary>
		/// This appends each item of others that array does not already contain, and posts a
		/// message with the number of duplicates skipped.
		/// </summary>
		private void AddRangeUnique<T>(List<T> array, List<T> others) where T : UnityEngine.Object {
			int count = 0;
			for(int i = 0; i < others.Count; i++) {
				if(!array.Contains(others[i])) {
					array.Add(others[i]);
				} else {
					count++;
				}
			}
			if(count > 0) { DebugManager.PostMessage("Found x" + count + " duplicates"); }
		}

		/// <summary>
		/// This rebuilds or extends the static zone and path lists, then removes from the mixer's
		/// weights any camera that no zone or path camera owns.
		/// </summary>
		public void ValidateSceneCameras() {
			// The debug message appears only with camera debugging on, an app manager present, a
			// full scan running and the screen not fully faded out.
			if(HelperEditorSettings.DebugShowCameraDebug && AppManagerSomerville.singleton && !sceneJustLoadedValid) {
				// Check if things have already been cleaned up...
				bool alreadyFadedOut = AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut();
				if(!alreadyFadedOut) {
					string fromScene = "ValidateSceneCameras";
					fromScene += UnityUtils.AddRichTextColourTag(" !ALL SCENES!", alreadyFadedOut ? Color.white : Color.red);
					if(alreadyFadedOut) { fromScene += " (Hidden Behind Screen Fade)"; }
					DebugManager.PostMessage(fromScene);
				}
			}

			float startTimeStamp = Time.realtimeSinceStartup;
			tempCameraCache.Clear();

			// Just load the new zones and paths on this scene
			if(sceneJustLoadedValid) {
				// In incremental mode only the loaded scene is searched. Nulls are purged before
				// the merge, and existing entries are kept.
				var zones = UnityUtils.FindComponentsInScene<CameraZone3D>(sceneJustLoaded, true);
				var paths = UnityUtils.FindComponentsInScene<CameraMixerPath>(sceneJustLoaded, true);

				PurgeNull3DCameraZones();
				PurgeNull2DCameraPaths();

				// Avoid duplication

				if(zones.Count > 0) {
					AddRangeUnique(m_3DCameraZones, zones);
                }
				if(paths.Count > 0) {

					AddRangeUnique(m_2DCameraPaths, paths);
				}
            // Just initializing, get all camera zones & paths
            } else {
				// A full scan replaces the static lists with new list objects, so any reference
				// held to the previous lists no longer sees updates.
				m_3DCameraZones = SomervilleUtils.FindComponentsInAllScenesAndAppManagerSomerville<CameraZone3D>(true);
				m_2DCameraPaths = SomervilleUtils.FindComponentsInAllScenesAndAppManagerSomerville<CameraMixerPath>(true);
            }

            // Validate camera weights for mixing
			if(m_GlobalMixingCamera == null && this != null) { 
				// Unity's == reports a destroyed component as null, so the check against this
				// avoids calling GetComponent on a destroyed mixer.
				m_GlobalMixingCamera = GetComponent<CinemachineMixingCamera>(); 
			}
			if(m_GlobalMixingCamera) {
				// This mixing camera is flagged as global so that other mixing cameras skip it, as
				// the trailing comment states.
				m_GlobalMixingCamera.m_GlobalMixingCamera = true; // Mark so other mixer cams can't find us
				// A camera is kept if any 3D zone's camera or any non-null path camera matches it;
				// otherwise it is queued for removal.
				foreach(KeyValuePair<CinemachineVirtualCameraBase, float> kvp in m_GlobalMixingCamera.m_CameraWeights) {
					bool containsCamera = false;
					// Check if camera exists in zones
					for(int i = 0; i < m_3DCameraZones.Count; i++) {
						if(m_3DCameraZones[i].m_Camera == kvp.Key) {
							containsCamera = true;
						}
					}
					// Check if camera exists in paths
					for(int i = 0; i < m_2DCameraPaths.Count; i++) {
						for(int j = 0; j < m_2DCameraPaths[i].m_PathCameras.Count; j++) {
							if(m_2DCameraPaths[i].m_PathCameras[j] != null && m_2DCameraPaths[i].m_PathCameras[j].Camera == kvp.Key) {
								containsCamera = true;
							}
						}
					}
					if(!containsCamera) {
						tempCameraCache.Add(kvp.Key);
					}
				}
				// Remove unused cameras from mixer
				for(int i = 0; i < tempCameraCache.Count; i++) {
					// Removal happens after enumeration, so the weight collection is not changed
					// mid-loop.
					m_GlobalMixingCamera.m_CameraWeights.Remove(tempCameraCache[i]);
				}
			}

			// With streaming debug on, the scan time in seconds is posted from the real-time
			// clock.
			if(HelperEditorSettings.DebugShowStreamingDebug) {
				float deltaTimeStamp = Time.realtimeSinceStartup - startTimeStamp;
				DebugManager.PostMessage("ValidateSceneCameras called - took " + deltaTimeStamp + "s");
			}
		}

		private void SceneLoaded(Scene scene, LoadSceneMode loadMode) {
			// Reading Instance resolves the singleton after the load, destroying any duplicate
			// mixer the new scene brought in.
			instance = Instance;
			// The next activation after a load should cut to the mixer rather than blend to it.
			m_InitialBlend = true;
			// Only the newly loaded scene is scanned, and its zones and paths are merged into the
			// existing static lists.
			ValidateSceneCamerasOnSceneLoad(scene);
		}
	}
}
