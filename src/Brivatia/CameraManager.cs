/*
 * Picks which Cinemachine virtual camera is live by giving it a high priority, and each frame
 * gathers yaw, distance and height overrides from camera zones and from the target's path follower
 * before passing them to each CameraDetails through its OnUpdate. External cameras can take over
 * through ActivateExternalCamera, which remembers the mode in use so DeactivateExternalCamera can
 * return to it. A blend override hook turns the first transition after game start, or after a cut
 * to an external camera, into a zero-length cut, and primes the cameras with a very large delta
 * time. Camera shake swaps a noise profile onto the shaken vCam's Perlin component and caches the
 * original settings so they can be restored, with optional gain fades run by a coroutine. Update
 * does nothing until the game and main player are ready, and Initialise runs once after that.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;

namespace brivatia
{
	public class CameraManager : MonoBehaviour
	{
        /// <summary>
        /// Every managed vCam gets one of these two values, and Cinemachine shows the highest
        /// priority, so 100 against 0 decides which camera is live.
        /// </summary>
        [Header("We enable cameras by setting their priority to high")]
        public static int ActiveCameraPriority = 100;
        public static int InactiveCameraPriority = 0;

        /// <summary>
        /// Reapplied with force by Update every frame that the mixer check passes, so a change made
        /// here takes effect on the next frame.
        /// </summary>
        [Header("Which mode is active")]
        public eMode currentMode = eMode.SideOnPathFollowingMode;

        public bool enableDebugHotKey = true;
        public KeyCode debugHotKey = KeyCode.C;
        /// <summary>
        /// Starts at -1 so the first hotkey press moves to index 0 of debugModes.
        /// </summary>
        private int debugModeIndex = -1;
        public KeyCode debugCycleEntityHotKey = KeyCode.O;
        public List<eMode> debugModes;
        /// <summary>
        /// Starts at -1 so the first press picks entity 0.
        /// </summary>
        private int debugModeEntityIndex = -1;
        /// <summary>
        /// Once set by the entity-cycle hotkey, it replaces the real target for the rest of every
        /// later frame.
        /// </summary>
        private Transform m_DebugTarget;

        public List<CameraDetails> cameras;
		/// <summary>
		/// Filled once from cameras in Initialise; Dictionary.Add throws if two entries share a
		/// mode.
		/// </summary>
		public Dictionary< eMode, CameraDetails > cameraDictionary = new Dictionary<eMode, CameraDetails>();

		[Header("Third Person Camera Details")]
		public Vector3 cameraOffsetThirdPerson = new Vector3(0, 2f, -1f);

        [Header("Side On Path Camera Details")]
		public Vector3 cameraOffsetSideOnPath = new Vector3(18f, 4f, 0);

		[Header("Top Down Camera Details")]
		public Vector3 cameraOffsetTopDown = new Vector3(0, 32f, -4f);
		public bool ignorePlayerYawTopDown = true;

		[Header("Orbit Camera Details")]
		public Vector3 cameraOffsetOrbit = new Vector3(9f, 2f, 0);
		public float orbitCameraSpinRate = 10f;

		/// <summary>
		/// The target's yaw, captured each Update; GetYaw returns it for styles that have no case
		/// of their own, such as Behind.
		/// </summary>
		private float behindTargetYaw = 0;

		// Keep a reference to camera settings we previously applied, so we can undo it
		private CameraSettings lastFramesCurrentCameraSettings = null;
		private bool wasOnAPath = false;
		private bool hasBeenInitialised = false;
		/// <summary>
		/// Written by the path follower through a ref parameter; while true, Update skips clearing
		/// the distance and height overrides, so the previous frame's values carry over.
		/// </summary>
		private bool keepOverridesActive;
		private bool overrideDistanceActive;
		private float overrideDistance;
		private bool overrideHeightActive;
		private float overrideHeight;
		private bool lockYAxis;
		/// <summary>
		/// The side-on yaw from before the last camera zone took effect; it is saved each frame
		/// that no zone is active and restored on exit when the zone asks for it.
		/// </summary>
		private float preOverrideSideOnYaw = 90f;

		/// <summary>
		/// Static so GetStyleYaw can read them without an instance; ResetData puts them back to 90
		/// and 0.
		/// </summary>
		private static float sideOnYaw = 90f;
		private static float orbitYaw = 0f;

		/// <summary>
		/// The mode to return to when the external camera is deactivated; ActivateExternalCamera
		/// never stores ExternalCameraInUse here.
		/// </summary>
		private CameraManager.eMode m_PreviousMode;
		
		// Use this instead of Camera.main, to get the active in scene Cinemachine vCam
		private CinemachineVirtualCameraBase m_ActiveExternalCamera;
		/// <summary>
		/// Also null when the active external camera is another vCam type, such as a mixing camera,
		/// not only when none is active.
		/// </summary>
		public CinemachineVirtualCamera ActiveExternalCamera => m_ActiveExternalCamera is CinemachineVirtualCamera ? m_ActiveExternalCamera as CinemachineVirtualCamera : null;
		
		/// <summary>
		/// Starts as Path_2D even though no external camera is active; DeactivateExternalCamera
		/// sets it to None.
		/// </summary>
		private CameraManager.eExternalCameraType m_ExternalCameraMode = eExternalCameraType.Path_2D;
		public eExternalCameraType ExternalCameraMode => m_ExternalCameraMode;
		private CinemachineBrain m_CineBrain;
		
		/// <summary>
		/// Cached in ResetData and fetched again in Update whenever it is missing or its Unity
		/// object has been destroyed.
		/// </summary>
		static Camera m_MainCamera = null;
		public static Camera MainCamera => m_MainCamera;
		
		/// <summary>
		/// Returns the internal list itself, so callers see later registrations and removals.
		/// </summary>
		public List<CinemachineDollyTracker> DollyCameras => cinemachineDollyTrackers;
		private List<CinemachineDollyTracker> cinemachineDollyTrackers = new List<CinemachineDollyTracker>();
		
		private EntityBase _cameraTarget = null;
		private EntityComponentPathFollower _cameraTargetPathFollower = null;
		
		/// <summary>
		/// Builds a multi-line status string: shake state, each cached noise profile keyed by vCam
		/// name, and the count of initial-blend calls.
		/// </summary>
		public string GetDebugForUI()
		{
			string result = "";
			
			// The [m_Noise] tag appears only while a shake noise profile is assigned.
			result += $"Shake {m_CameraShake.ToString()} {(m_Noise ? " [m_Noise]" : "")}\n";
			
			if (m_CachedNoiseProfiles.Count > 0)
			{
				result += $"m_CachedNoiseProfiles x{m_CachedNoiseProfiles.Count}\n";
				int i = 0;
				foreach (var keyPair in m_CachedNoiseProfiles)
				{
					string noiseProfile = "[no-noise-profile]";
					if (keyPair.Value.NoiseProfile)
					{
						noiseProfile = keyPair.Value.NoiseProfile.name;
					}
					
					result += $"{++i}.{keyPair.Key.name} {UnityUtils.AddRichTextColourTag(noiseProfile, Color.cyan)}\n";
				}
			}
			
			result += $"CameraManager: OIBs:{DebugOverrideInitialBlendCallTotal}\n";

			return result;
		}
		
		/// <summary>
		/// Counts calls to SnapToActiveCameraFutureTrans and OverrideInitialBlend; it is only read
		/// by the debug string.
		/// </summary>
		public int DebugOverrideInitialBlendCallTotal { get; set; } = 0;

		/// <summary>
		/// Returns false and leaves the list untouched while Instance is null, which is the case
		/// until the game is ready. Registering the same dolly twice adds it twice, and each
		/// unregister removes one copy.
		/// </summary>
		public static bool TryRegisterDolly(CinemachineDollyTracker dolly, bool register)
		{
			if (Instance)
			{
				if (register)
				{
					Instance.cinemachineDollyTrackers.Add(dolly);
				}
				else
				{
					Instance.cinemachineDollyTrackers.Remove(dolly);
				}
				
				return true;
			}
			return false;
		}

        /// <summary>
        /// Null until AppManagerSomerville reports the game ready; after that it is the manager
        /// held on the game status.
        /// </summary>
        public static CameraManager Instance
        {
            get
            {
                if (!AppManagerSomerville.IsGameReady)
                {
                    return null;
                }
                return AppManagerSomerville.singleton.gameStatus.cameraManager;
            }
        }

        /// <summary>
        /// Uses the override camera entity when one is set, otherwise the current player. The path
        /// follower lookup is cached and repeated only when the target entity changes, so
        /// GetComponentInChildren is not called every frame. Returns false with both outputs null
        /// when the game or player is not ready or no entity is set.
        /// </summary>
        public bool GetTarget(out Transform transform, out EntityComponentPathFollower path_follower)
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				transform = null;
				path_follower = null;
				return false;
			}

			var target_entity = AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity ? AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity : AppManagerSomerville.singleton.gameSettings.currentPlayerEntity;
			if (_cameraTarget != target_entity)
			{
				_cameraTarget = target_entity;
				{
					_cameraTargetPathFollower = _cameraTarget ? _cameraTarget.GetComponentInChildren<EntityComponentPathFollower>() : null;
				}
			}

			if (!_cameraTarget)
			{
				transform = null;
				path_follower = null;
				return false;
			}

			// The entity's PositionTracker is returned rather than its own transform.
			transform = _cameraTarget.PositionTracker;
			path_follower = _cameraTargetPathFollower;

			return true;
		}

        /// <summary>
        /// Runs once, from the first Update in which the game and main player are ready.
        /// </summary>
        private void Initialise()
        {
	        foreach (var camera in cameras)
	        {
		        cameraDictionary.Add(camera.mode, camera);
	        }
	        ResetData();
        }

		public static void OnNewGameStarted()
		{
			GlobalCameraMixer.OnNewGameStarted();
			CameraShakeManager.OnNewGameStarted();
		}

		public void DoSoftGameResetDuringFadedLevelTransition()
		{
			ResetData();
		}

		/// <summary>
		/// Returns yaw, the cached camera, shake and the noise cache to their starting state.
		/// Setting initialiseYawLerp makes the next UpdateCameraRelativeYaw snap to the camera's
		/// yaw instead of lerping from a stale value. Called by Initialise and by the soft reset.
		/// </summary>
		public void ResetData()
		{
			sideOnYaw = 90f;
			orbitYaw = 0f;
			preOverrideSideOnYaw = sideOnYaw;
			lastFramesCurrentCameraSettings = null;
			m_MainCamera = Camera.main;
			initialiseYawLerp = true;
			
			// Reset any on-going camera shake
			if (m_FadeRoutine != null)
			{
				StopCoroutine(m_FadeRoutine);
				m_FadeRoutine = null;
			}
			// Stops shake with no fade, which restores every cached noise profile before the cache
			// is cleared.
			SetCameraShake(true, 0f);

			m_CachedNoiseProfiles.Clear();
			m_ResetVCamsList.Clear();
		}

		/// <summary>
		/// A smoothed copy of the main camera's yaw: it follows the camera exactly until the two
		/// differ by more than 30 degrees, then eases across over lerpYawPeriod seconds.
		/// </summary>
		private float CurrentYawForCameraRelativeInput;
		private bool initialiseYawLerp;
		private bool lerpingToYaw;
		private float lerpingToYawTimer;
		private float lerpStartYaw;
		private const float lerpYawPeriod = 1f;

		/// <summary>
		/// Example: the current value is 0 and the camera jumps to 90. The 90-degree gap exceeds
		/// 30, so a lerp starts from 0; after 0.5 s with a 1 s period, t is 0.5 and the yaw is 45.
		/// At t of 1 or more it clamps and stops. The camera yaw is read again each frame, so the
		/// lerp tracks a moving camera.
		/// </summary>
		private void UpdateCameraRelativeYaw(float elapsed)
		{
			// Losing the game, the player or the camera forces a snap on the next valid frame.
			if (!AppManagerSomerville.IsGameAndMainPlayerReady || !m_MainCamera)
			{
				initialiseYawLerp = true;
			}
			
			if (!m_MainCamera)
				return;
			
			float kTargetYaw = m_MainCamera.transform.eulerAngles.y;
			
			if (initialiseYawLerp)
			{
				initialiseYawLerp = false;
				CurrentYawForCameraRelativeInput = kTargetYaw;
			}

			// in degrees, let's sharpen up
			if (!lerpingToYaw && Mathf.Abs(Mathf.DeltaAngle(CurrentYawForCameraRelativeInput, kTargetYaw)) > 30f)
			{
				lerpingToYaw = true;
				lerpingToYawTimer = 0f;
				lerpStartYaw = CurrentYawForCameraRelativeInput;
			}

			if (lerpingToYaw)
			{
				lerpingToYawTimer += elapsed;
				float t = lerpingToYawTimer / lerpYawPeriod;
				
				if (t >= 1f)
				{
					lerpingToYaw = false;
					t = 1f;
				}
				
				CurrentYawForCameraRelativeInput = Mathf.LerpAngle(lerpStartYaw, kTargetYaw, t);
			}
			else
			{
				CurrentYawForCameraRelativeInput = kTargetYaw;
			}
		}

		/// <summary>
		/// Order matters here: overrides are cleared, then rebuilt from camera zones and the path
		/// follower, and only then are the CameraDetails updated, so they read this frame's values
		/// through GetFollowOffset and GetYaw.
		/// </summary>
		private void Update()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				return;
			}

			if (!hasBeenInitialised)
			{
				Initialise();
				hasBeenInitialised = true;
			}
			
			if (!m_MainCamera)
			{
				m_MainCamera = Camera.main;
			}

			float elapsed = Time.deltaTime;
			
			EntityComponentPathFollower pathFollower = null;
			
			if (!GetTarget(out var target, out pathFollower))
			{
				return;
			}
			
			// Force the update
			if (GlobalCameraMixer.Instance == null || GlobalCameraMixer.GlobalCameraMixerActive)
			{
				SetNewMode(currentMode, true);
			}
			else
			{
				return;
			}
			
			if (m_DebugTarget)
				target = m_DebugTarget;
			
			if (HelperEditorSettings.DebugAllowCameraDebug && enableDebugHotKey && debugModes.Count > 0)
			{
				if (Input.GetKeyDown(debugHotKey))
				{
					debugModeIndex++;
					if (debugModeIndex >= debugModes.Count)
					{
						debugModeIndex = 0;
					}
					SetNewMode(debugModes[debugModeIndex]);
				}
				if (Input.GetKeyDown(debugCycleEntityHotKey))
				{
					var entities = FindObjectsOfType<EntityBase>();
					// The modulo wraps the index back to 0 after the last entity found.
					debugModeEntityIndex = (debugModeEntityIndex + 1)%entities.Length;

					// The debug target is switched only if at least one camera has a Cinemachine
					// camera.
					for (int i = 0; i < cameras.Count; ++i)
					{
						var camera = cameras[i];
						if (camera && camera.cinemachineCamera)
						{
							m_DebugTarget = entities[debugModeEntityIndex].transform;
							target = entities[debugModeEntityIndex].transform;
						}
					}
				}

				float mouseWheelDelta = Input.GetAxis("Mouse ScrollWheel");
				if (mouseWheelDelta != 0.0f)
				{
					for (int i = 0; i < cameras.Count; ++i)
					{
						var camera = cameras[i];
						if (camera && camera.cinemachineCamera)
						{
							if (camera.mode == currentMode)
							{
								// A positive wheel delta reduces the current mode's x offset by 5
								// units per unit of delta.
								camera.followOffset.x -= mouseWheelDelta*5f;
							}
						}
					}
				}
			}
			
			bool isOnAPath = false;

			// Only clear the overrides at the start of this method
			if (!keepOverridesActive)
			{
				overrideDistanceActive = false;
				overrideHeightActive = false;
			}

			CameraSettings settings = null;
			// CameraSettings on the zone that owns the shape take precedence; the shape's own
			// component is the fallback.
			if (ShapeManager.IsInside("is_camera_zone", target.position, out var shape))
			{
				if (shape.ownedByZone)
				{
					settings = shape.ownedByZone.gameObject.GetComponent<CameraSettings>();
				}

				if (settings == null)
				{
					settings = shape.gameObject.GetComponent<CameraSettings>();
				}

				if (settings)
				{
					// Example: a zone facing 30 degrees with flipView180 set gives a side-on yaw
					// of 210.
					float camYaw = settings.transform.eulerAngles.y;
					if (settings.cameraStyle == CameraSettings.eCameraStyle.StaticSideOnUsingBespokeYaw)
					{
						camYaw = settings.bespokeCameraYaw;
					}

					if (settings.flipView180)
					{
						camYaw += 180f;
					}
					
					sideOnYaw = camYaw;

					// Zero means no override; any non-zero distance or height replaces the default
					// offset through GetFollowOffset.
					float distance = settings.overrideCameraDistance;
					if (distance != 0f)
					{
						overrideDistanceActive = true;
						overrideDistance = distance;
					}

					float height = settings.overrideCameraHeight;
					if (height != 0f)
					{
						overrideHeightActive = true;
						overrideHeight = height;
					}
				}
			}
			
			// The path follower is applied after the zone, so its yaw and overrides win when both
			// are present. If it returns no settings, TryUpdateFromSettings changes nothing and
			// the zone values remain.
			if (pathFollower && pathFollower.IsFollowingPathOrZoneCentre)
			{
				isOnAPath = true;
				TryUpdateFromSettings(pathFollower.GetCameraSettings(ref keepOverridesActive), pathFollower);
			}

			wasOnAPath = isOnAPath;
			behindTargetYaw = target.rotation.eulerAngles.y;

			// Grows without wrapping; at the default 10 degrees per second it completes a turn
			// every 36 seconds.
			orbitYaw += elapsed*orbitCameraSpinRate;

			// On the first frame after leaving a zone whose settings set restoreOriginalYawOnExit,
			// sideOnYaw goes back to the saved value. On later frames with no zone, the current
			// yaw is saved instead, so the saved value is the yaw from just before the next zone
			// is entered.
			if (settings == null)
			{
				// No zone settings applied this frame
				if (lastFramesCurrentCameraSettings != null)
				{
					if (lastFramesCurrentCameraSettings.restoreOriginalYawOnExit)
					{
						Debug.Log($"Restoring cam yaw to pre-CameraSettng {preOverrideSideOnYaw}");
						sideOnYaw = preOverrideSideOnYaw;	
					}
				}
				else
				{
					preOverrideSideOnYaw = sideOnYaw;
				}
			}

			lastFramesCurrentCameraSettings = settings;

            for (int i = 0; i < cameras.Count; ++i)
			{
				if (cameras[i])
				{
                    cameras[i].OnUpdate(this, elapsed, target, pathFollower);
                }
			}
			
			// m_StartTime is set by OnStartGame, and 0.1 seconds later the initial blend hook is
			// removed if it has not already removed itself. Removing a handler that is not
			// subscribed has no effect, and float.MaxValue stops this from running again.
			if (Time.time > m_StartTime + m_RemoveAfterDuration)
			{
				CinemachineCore.GetBlendOverride -= OverrideInitialBlend;
				m_StartTime = float.MaxValue; // Prevent this from running again
			}
			
			// If we've got a fade routine, don't update
			if (m_FadeRoutine == null)
			{
				UpdateCameraShake();
			}

			UpdateCameraRelativeYaw(elapsed);
		}

		/// <summary>Updates overrides using CameraSettings on an entity. </summary>
		private bool TryUpdateFromSettings(CameraSettings cameraSettings, EntityComponentPathFollower pathFollower)
		{
			if (cameraSettings)
			{
				float distance = cameraSettings.overrideCameraDistance;
				float height = cameraSettings.overrideCameraHeight;
				
				float camYaw = 0f;
				if (pathFollower)
				{
					camYaw = pathFollower.currentPathYaw;	
				}
                
				if (cameraSettings.cameraStyle == CameraSettings.eCameraStyle.StaticSideOnUsingBespokeYaw)
				{
					camYaw = cameraSettings.bespokeCameraYaw;
				}
				
				if (cameraSettings.flipView180)
				{
					camYaw += 180f;
				}

				sideOnYaw = camYaw;
				overrideDistanceActive = !(distance == 0);
				overrideDistance = distance;
				overrideHeightActive = !(height == 0);
				overrideHeight = height;

                return true;
			}

            return false;
		}
		
		/// <summary>
		/// Side-on replaces x, the sideways distance; every other style replaces z instead.
		/// Example: default (18,4,0) with a distance override of 12 and a height override of 6
		/// gives (12,6,0) for SideOn and (18,6,12) for Behind.
		/// </summary>
		public Vector3 GetFollowOffset(eStyle style, Vector3 defaultOffset)
		{
			float distance = defaultOffset.x;
			float backwardsDistance = defaultOffset.z;
			float height = overrideHeightActive ? overrideHeight : defaultOffset.y;

			if (style == eStyle.SideOn)
			{
				if (overrideDistanceActive)
				{
					distance = overrideDistance;
				}
			}
			else
			{
				if (overrideDistanceActive)
				{
					backwardsDistance = overrideDistance;
				}
			}

			return new Vector3(distance, height, backwardsDistance);
		}
		
		/// <summary>
		/// Gives the active priority to each camera whose mode matches and the inactive one to the
		/// rest, so several cameras sharing a mode all go high. Without force, a call with the
		/// current mode does nothing.
		/// </summary>
		private void SetNewMode(eMode newMode, bool force = false)
		{
			if (force || newMode != currentMode)
			{
				currentMode = newMode;

                for (int i = 0; i < cameras.Count; ++i)
				{
					var camera = cameras[i];
					if (camera && camera.cinemachineCamera)
					{
						camera.cinemachineCamera.Priority = (camera.mode == currentMode) ? ActiveCameraPriority : InactiveCameraPriority;
					}
				}
			}
		}

		/// <summary>
		/// Differs from GetStyleYaw only in the fallback: None and Behind return the target's yaw
		/// here but 0 there.
		/// </summary>
		public float GetYaw(eStyle style)
		{
			switch (style)
			{
				case eStyle.SideOn:
				{
					return sideOnYaw;
				}

				case eStyle.Orbit:
				{
					return orbitYaw;
				}
				
				case eStyle.StaticForward:
				{
					return 0f;
				}

				case eStyle.StaticRight:
				{
					return 90f;
				}

				case eStyle.StaticBackward:
				{
					return 180f;
				}

				case eStyle.StaticLeft:
				{
					return 270f;
				}
			}

			return behindTargetYaw;
		}

		public static float GetStyleYaw(eStyle style)
		{
			switch (style)
			{
				case eStyle.SideOn:
					return sideOnYaw;
				case eStyle.Orbit:
					return orbitYaw;
				case eStyle.StaticForward:
					return 0f;
				case eStyle.StaticRight:
					return 90f;
				case eStyle.StaticBackward:
					return 180f;
				case eStyle.StaticLeft:
					return 270f;
			}
			return 0;
		}

		public CameraDetails GetSideOnCameraDetails()
		{
			for (int i = 0; i < cameras.Count; ++i)
			{
				var camera = cameras[i];
				if (camera && camera.cinemachineCamera && camera.mode == eMode.SideOnPathFollowingMode)
				{
					return camera;
				}
			}
			return null;
		}

		/// <summary>
		/// How long after OnStartGame Update waits before unhooking OverrideInitialBlend.
		/// </summary>
		private float m_RemoveAfterDuration = 0.1f;
		
		/// <summary>
		/// Returns early, with nothing changed, when the same camera is passed again without
		/// forceUpdate. The mode is saved only when not already external, so chaining external
		/// cameras still returns to the original mode. While a Zone_3D camera is active, only
		/// another Zone_3D can replace it; other types are ignored until it is deactivated.
		/// </summary>
		public void ActivateExternalCamera(CinemachineVirtualCameraBase cam, CameraManager.eExternalCameraType camType, bool cutToExternalCam = false, bool forceUpdate = false, bool disableCurrentCam = true, CinemachineCore.GetBlendOverrideDelegate blendOverride = null)
		{
			if (cam == m_ActiveExternalCamera && forceUpdate == false)
			{
				return;
			}

			if (!Equals(currentMode, eMode.ExternalCameraInUse))
			{
				m_PreviousMode = currentMode;
			}
			
			if (m_ActiveExternalCamera != null)
			{
				// When changing from a Zone_3D to another camera type, call fail, currently we only want to go back to normal cameras when we exit these camera zones 
				if (m_ExternalCameraMode == CameraManager.eExternalCameraType.Zone_3D && camType != CameraManager.eExternalCameraType.Zone_3D)
					return;

				if (disableCurrentCam)
				{
					m_ActiveExternalCamera.Priority = InactiveCameraPriority;
				}
			}

			cam.Priority = ActiveCameraPriority;
			m_ActiveExternalCamera = cam;

			m_ExternalCameraMode = camType;
			
			SetNewMode(eMode.ExternalCameraInUse, true);

			// A cut hooks OverrideInitialBlend, which turns the next blend into a cut and then
			// unhooks itself. A caller's blendOverride is subscribed instead when there is no cut;
			// this class does not unsubscribe it.
			if (cutToExternalCam)
			{
				cam.MoveToTopOfPrioritySubqueue();
				CinemachineCore.GetBlendOverride += OverrideInitialBlend;
			}
			else if (blendOverride != null)
			{
				cam.MoveToTopOfPrioritySubqueue();
				CinemachineCore.GetBlendOverride += blendOverride;
			}

			// Toggling enabled off and on makes Unity run the vCam's OnDisable and OnEnable.
			cam.enabled = false;
			cam.enabled = true;
		}

		/// <summary>
		/// Only the currently active external camera restores the previous mode; any other cam
		/// passed in just gets the inactive priority.
		/// </summary>
		public void DeactivateExternalCamera(CinemachineVirtualCameraBase cam, CinemachineCore.GetBlendOverrideDelegate blendOverride = null)
		{
			if (m_ActiveExternalCamera != null && ReferenceEquals(m_ActiveExternalCamera, cam))
			{
				m_ActiveExternalCamera.Priority = InactiveCameraPriority;
				m_ActiveExternalCamera = null;
				m_ExternalCameraMode = CameraManager.eExternalCameraType.None;
				
				if (blendOverride != null)
				{
					CinemachineCore.GetBlendOverride += blendOverride;
				}
				
				SetNewMode(m_PreviousMode, true);
			}

			if (cam)
			{
				cam.Priority = InactiveCameraPriority;
			}
		}

		private float m_StartTime = 0f;
		
		/// <summary>
		/// Does nothing when no Cinemachine brain exists. Otherwise it snaps the active camera now,
		/// listens for camera activations to snap again, hooks OverrideInitialBlend so the first
		/// blend is a cut, and records the start time Update uses to remove that hook.
		/// </summary>
		public void OnStartGame()
		{
			if (CinemachineCore.Instance.BrainCount > 0)
			{
				m_CineBrain = CinemachineCore.Instance.GetActiveBrain(0);
				
				SnapToActiveCameraFutureTrans();
				
				// This ensures the cut from CamBrain to initial vCam in GlobalCameraMixer is a cut, and only happens once
				m_CineBrain.m_CameraActivatedEvent.AddListener(SnapToInitialCamera);
				CinemachineCore.GetBlendOverride += OverrideInitialBlend;

				m_StartTime = Time.time;
			}
		}

		/// <summary>
		/// The listener removes itself only once the first vCam in CinemachineCore's list has the
		/// active priority and is not the side-on path camera; activations of the side-on camera
		/// leave it listening.
		/// </summary>
		private void SnapToInitialCamera(ICinemachineCamera arg0, ICinemachineCamera arg1)
		{
			if (CinemachineCore.Instance.VirtualCameraCount > 0)
			{
				if (CinemachineCore.Instance.GetVirtualCamera(0).Priority.Equals(ActiveCameraPriority))
				{
					if (!ReferenceEquals(CinemachineCore.Instance.GetVirtualCamera(0), GetSideOnCameraDetails().cinemachineCamera))
					{
						SnapToActiveCameraFutureTrans();
				
						m_CineBrain.m_CameraActivatedEvent.RemoveListener(SnapToInitialCamera);
					}
				}
			}
		}
		
		/// <summary>
		/// Runs this manager's Update at once so priorities and targets are current, then updates
		/// the first vCam with a delta time over 1000 seconds, far longer than any damping, so its
		/// state settles in one step. A mixing camera's children are primed the same way, and each
		/// CinemachineHelper on them is triggered.
		/// </summary>
		public void SnapToActiveCameraFutureTrans()
		{
			DebugOverrideInitialBlendCallTotal++;

			if (CinemachineCore.Instance.BrainCount > 0)
			{
				m_CineBrain = CinemachineCore.Instance.GetActiveBrain(0);
				
				if (CinemachineCore.Instance.VirtualCameraCount > 0)
				{
					int currentPriority = CinemachineCore.Instance.GetVirtualCamera(0).Priority;
				
					if (currentPriority.Equals(ActiveCameraPriority))
					{
						{
							Update();
				
							var initialVCam = CinemachineCore.Instance.GetVirtualCamera(0);
							initialVCam.UpdateCameraState(Vector3.up, Time.deltaTime + 1000f);
							
							if (initialVCam is CinemachineMixingCamera)
							{
								var mixingCam = initialVCam as CinemachineMixingCamera;
								
								// Prime the chosen path vCam
								foreach (KeyValuePair<CinemachineVirtualCameraBase, float> child in mixingCam.m_CameraWeights)
								{
									if (child.Key)
									{
										var helper = child.Key.GetComponent<CinemachineHelper>();
										
										// Trigger a big enough delta time to force the CM3 noise update
										if (helper != null)
										{
											helper.TriggerUpdate();
										}
										
										child.Key.UpdateCameraState(Vector3.up, Time.deltaTime + 1000f);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Primes both cameras and any mixing-camera children the same way as
		/// SnapToActiveCameraFutureTrans, then unsubscribes itself, so only the first blend it sees
		/// becomes a zero-length cut and later blends keep their normal definitions.
		/// </summary>
		private CinemachineBlendDefinition OverrideInitialBlend(ICinemachineCamera fromVcam, ICinemachineCamera toVcam, CinemachineBlendDefinition defaultBlend, MonoBehaviour owner)
		{
			DebugOverrideInitialBlendCallTotal++;

			if (toVcam is CinemachineMixingCamera)
			{
				var mixingCam = toVcam as CinemachineMixingCamera;
				
				// Prime the chosen path vCam
				foreach (KeyValuePair<CinemachineVirtualCameraBase, float> child in mixingCam.m_CameraWeights)
				{
					if (child.Key != null)
					{
						var helper = child.Key.GetComponent<CinemachineHelper>();
						
						// Trigger a big enough delta time to force the CM3 noise update
						if (helper != null)
						{
							helper.TriggerUpdate();
						}
						
						child.Key.UpdateCameraState(Vector3.up, Time.deltaTime + 1000f);
					}
				}
			}

			// Trigger a big enough delta time to force the CM3 noise update
			fromVcam.UpdateCameraState(Vector3.up, Time.deltaTime + 1000f);
			toVcam.UpdateCameraState(Vector3.up, Time.deltaTime + 1000f);

			CinemachineCore.GetBlendOverride -= OverrideInitialBlend;
			
			return new CinemachineBlendDefinition(CinemachineBlendDefinition.Style.Cut, 0f);
		}

		#region CAMERA SHAKE
		
		/// <summary>
		/// Snapshot of a vCam's Perlin settings taken before shake overwrites them, restored when
		/// shake stops or when another camera takes the shake.
		/// </summary>
		private struct NoiseCache
		{
			public NoiseSettings NoiseProfile;
			public Vector3 PivotOffset;
			public float AmplitudeGain;
			public float FrequencyGain;

			public NoiseCache(NoiseSettings noiseSettings, Vector3 pivotOffset, float amplitude, float frequency)
			{
				NoiseProfile = noiseSettings;
				PivotOffset = pivotOffset;
				AmplitudeGain = amplitude;
				FrequencyGain = frequency;
			}
		}

		/// <summary>
		/// Shake gains applied at full strength; TriggerCameraShake replaces them.
		/// </summary>
		private float m_AmplitudeGain = 0.3f;
		private float m_FrequencyGain = 0.3f;
		
		/// <summary>
		/// FadeIn and FadeOut hold while FadeCameraShakeRoutine runs, Active means full gains, and
		/// None follows a full stop, which also empties the cache.
		/// </summary>
		public enum eCameraShake { None, FadeOut, FadeIn, Active }
		public eCameraShake m_CameraShake = eCameraShake.None;

		private Dictionary<CinemachineVirtualCamera, NoiseCache> m_CachedNoiseProfiles = new Dictionary<CinemachineVirtualCamera, NoiseCache>();
		
		private float m_ShakeDuration = 0f;
		private float m_FadeOutDuration = 0f;
		private NoiseSettings m_Noise = null;
		/// <summary>
		/// While non-null, Update skips its own UpdateCameraShake call because the coroutine drives
		/// it.
		/// </summary>
		private Coroutine m_FadeRoutine = null;
		private float m_ShakeStartTime = 0f;
		private List<CinemachineVirtualCamera> m_ResetVCamsList = new List<CinemachineVirtualCamera>();

		/// <summary>
		/// A shakeDuration of 0 means the shake runs until stopped; otherwise it starts fading out
		/// that many seconds after this call, fade-in time included. With no fade-in,
		/// SetCameraShake does nothing and the gains are first applied by the next Update.
		/// </summary>
		public void TriggerCameraShake(NoiseSettings noise, float amplitudeGain, float frequencyGain, float shakeDuration = 0f, float fadeOutDuration = 0f, float fadeInDuration = 0f)
		{
			m_Noise = noise;
			m_AmplitudeGain = amplitudeGain;
			m_FrequencyGain = frequencyGain;
			m_ShakeDuration = shakeDuration;
			m_FadeOutDuration = fadeOutDuration;
			m_CameraShake = fadeInDuration > 0f ? eCameraShake.FadeIn : eCameraShake.Active;
			m_ShakeStartTime = Time.time;
			
			SetCameraShake(false, fadeInDuration);
		}
		
		/// <summary>
		/// With a positive fade, starts a fade coroutine and replaces any that is running;
		/// stopCamShake false fades in and true fades out. With no fade, a stop restores each
		/// cached vCam's Perlin settings and clears all shake state at once, while a start does
		/// nothing here.
		/// </summary>
		public void SetCameraShake(bool stopCamShake, float fadeDuration = 0f)
		{
			if (fadeDuration > 0f)
			{
				if (m_FadeRoutine != null)
				{
					StopCoroutine(m_FadeRoutine);
				}
				
				m_FadeRoutine = StartCoroutine(FadeCameraShakeRoutine(fadeDuration, !stopCamShake));
			}
			else
			{
				if (stopCamShake)
				{
					foreach (var prevNoiseModel in m_CachedNoiseProfiles)
					{
						var shakeComponent = prevNoiseModel.Key.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
						if (shakeComponent)
						{
							shakeComponent.m_NoiseProfile = prevNoiseModel.Value.NoiseProfile;
							shakeComponent.m_FrequencyGain = prevNoiseModel.Value.FrequencyGain;
							shakeComponent.m_AmplitudeGain = prevNoiseModel.Value.AmplitudeGain;
							shakeComponent.m_PivotOffset = prevNoiseModel.Value.PivotOffset;
						}
					}
					
					m_ShakeDuration = 0f;
					m_FadeOutDuration = 0f;
					m_CachedNoiseProfiles.Clear();
					m_Noise = null;
					m_CameraShake = eCameraShake.None;
				}
			}
		}
		
		/// <summary>
		/// Each frame passes the fade progress to UpdateCameraShake. When time runs out, a fade-out
		/// stops the shake fully and a fade-in becomes Active.
		/// </summary>
		private IEnumerator FadeCameraShakeRoutine(float fadeDuration, bool fadeIn)
		{
			m_CameraShake = fadeIn ? eCameraShake.FadeIn : eCameraShake.FadeOut;
			
			float fadeStartTime = Time.time;
			float timeElapsed = 0f;
			
			while (Time.time < fadeStartTime+fadeDuration)
			{
				UpdateCameraShake(fadeDuration, timeElapsed);
				timeElapsed += Time.deltaTime;
				yield return null;
			}

			if (m_CameraShake == eCameraShake.FadeOut)
			{
				SetCameraShake(true);
			}
			else
			{
				m_CameraShake = eCameraShake.Active;
			}

			m_FadeRoutine = null;
		}
		
		/// <summary>
		/// When a timed Active shake expires, hands over to SetCameraShake, which fades out or
		/// stops at once. Then it shakes the camera the mode shows: the external vCam for None or
		/// Timeline types, each active mixer camera for Global, or the side-on path camera in that
		/// mode; other modes and external types get no shake.
		/// </summary>
		public void UpdateCameraShake(float fadeDuration = 0f, float timeElapsed = 0f)
		{
			if (m_CameraShake == eCameraShake.Active && m_ShakeDuration > 0f && Time.time > m_ShakeStartTime + m_ShakeDuration)
			{
				SetCameraShake(true, m_FadeOutDuration);
			}
			
			if (m_CameraShake != eCameraShake.None)
			{
				if (currentMode == eMode.ExternalCameraInUse && (m_ExternalCameraMode == eExternalCameraType.None || m_ExternalCameraMode == eExternalCameraType.Timeline))
				{
					var pathCam = m_ActiveExternalCamera as CinemachineVirtualCamera;
					SetCameraNoiseProfile(pathCam, timeElapsed, fadeDuration);
				}
				else if (currentMode == eMode.ExternalCameraInUse && m_ExternalCameraMode == eExternalCameraType.Global)
				{
					var camList = GlobalCameraMixer.GetActiveCameras();
					for (int i = 0; i < camList.Count; ++i)
					{
						SetCameraNoiseProfile(camList[i], timeElapsed, fadeDuration);
					}
				}
				else if (currentMode == eMode.SideOnPathFollowingMode)
				{
					var cam = GetSideOnCameraDetails().cinemachineCamera;
					SetCameraNoiseProfile(cam, timeElapsed, fadeDuration);
				}
			}
		}
		
		/// <summary>
		/// The first time a vCam is shaken, its Perlin settings are cached and the shake profile
		/// assigned; every call then sets the gains. Each other cached vCam is then restored and
		/// dropped from the cache. A null camera returns early and leaves the other cached cameras
		/// as they are.
		/// </summary>
		private void SetCameraNoiseProfile(CinemachineVirtualCamera cam, float timeElapsed, float fadeDuration)
		{
			m_ResetVCamsList.Clear();
			
			if (cam == null)
			{
				return;
			}
			
			var perlinCam = cam.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
			
			// Add this component is it doesn't already exist on the vCam
			if (perlinCam == null)
			{
				perlinCam = cam.AddCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
			}
			
			if (perlinCam != null)
			{
				if (!m_CachedNoiseProfiles.ContainsKey(cam))
				{
                    // Gains are cached as 0 when the vCam had no noise profile, so a fade-in
                    // starts from stillness and a fade-out ends at it.
                    m_CachedNoiseProfiles.Add(cam, new NoiseCache(perlinCam.m_NoiseProfile, perlinCam.m_PivotOffset, perlinCam.m_NoiseProfile != null ? perlinCam.m_AmplitudeGain : 0f, perlinCam.m_NoiseProfile != null ? perlinCam.m_FrequencyGain : 0f));
					perlinCam.m_NoiseProfile = m_Noise;
				}
				
				perlinCam.m_FrequencyGain = m_FrequencyGain;
				perlinCam.m_AmplitudeGain = m_AmplitudeGain;
			}
			
			// Example: fading in over 2 s with 0.5 s elapsed, a cached amplitude of 0 and a shake
			// amplitude of 1 gives 0.25; a fade-out runs the other way.
			if (fadeDuration > 0f)
			{
				m_CachedNoiseProfiles.TryGetValue(cam, out var noiseCache);
				perlinCam.m_AmplitudeGain = Mathf.Lerp(m_CameraShake == eCameraShake.FadeIn ? noiseCache.AmplitudeGain : m_AmplitudeGain, m_CameraShake == eCameraShake.FadeIn ? m_AmplitudeGain : noiseCache.AmplitudeGain, timeElapsed/fadeDuration);
				perlinCam.m_FrequencyGain = Mathf.Lerp(m_CameraShake == eCameraShake.FadeIn ? noiseCache.FrequencyGain : m_FrequencyGain, m_CameraShake == eCameraShake.FadeIn ? m_FrequencyGain : noiseCache.FrequencyGain, timeElapsed/fadeDuration);
			}
			
			foreach (var camNoiseKeyValue in m_CachedNoiseProfiles)
			{
				if (camNoiseKeyValue.Key != cam)
				{
					m_ResetVCamsList.Add(camNoiseKeyValue.Key);
				}
			}
			
			// Now reset key value pairs to non shake cam details
			for (int i = 0; i < m_ResetVCamsList.Count; ++i)
			{
				var camPerlin = m_ResetVCamsList[i] ? m_ResetVCamsList[i].GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>() : null;
				if (camPerlin)
				{
					m_CachedNoiseProfiles.TryGetValue(m_ResetVCamsList[i], out var noiseCache);
					camPerlin.m_NoiseProfile = noiseCache.NoiseProfile;
					camPerlin.m_FrequencyGain = noiseCache.FrequencyGain;
					camPerlin.m_AmplitudeGain = noiseCache.AmplitudeGain;
					camPerlin.m_PivotOffset = noiseCache.PivotOffset;
				}
				m_CachedNoiseProfiles.Remove(m_ResetVCamsList[i]);
			}
		}
		#endregion
		
		/// <summary>
		/// Points the live camera or cameras at lookAtObj and sets UpdateVCam false on each
		/// CinemachineHelper found. ResetActiveCameraLookAt sets the flag back but leaves LookAt as
		/// this set it.
		/// </summary>
		public void SetActiveCameraLookAt(Transform lookAtObj)
		{
			if (currentMode == eMode.ExternalCameraInUse && m_ExternalCameraMode == eExternalCameraType.Global)
			{
				var camList = GlobalCameraMixer.GetActiveCameras();
				for (int i = 0; i < camList.Count; ++i)
				{
					var cam = camList[i];
					
					var helper = cam.GetComponent<CinemachineHelper>();
					if (helper)
					{
						helper.UpdateVCam = false;
					}
					
					cam.LookAt = lookAtObj;
				}
			}
			else
			{
				// Outside external mode this reads the brain's active vCam, which m_CineBrain
				// provides only after OnStartGame or SnapToActiveCameraFutureTrans has set it.
				var cam = (currentMode == eMode.ExternalCameraInUse) ? ActiveExternalCamera : m_CineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;
				
				var helper = cam.GetComponent<CinemachineHelper>();
				if (helper)
				{
					helper.UpdateVCam = false;
				}
				
				cam.LookAt = lookAtObj;
			}
		}

		public void ResetActiveCameraLookAt()
		{
			if (currentMode == eMode.ExternalCameraInUse && m_ExternalCameraMode == eExternalCameraType.Global)
			{
				var camList = GlobalCameraMixer.GetActiveCameras();
				for (int i = 0; i < camList.Count; ++i)
				{
					var helper = camList[i].GetComponent<CinemachineHelper>();
					if (helper)
					{
						helper.UpdateVCam = true;
					}
				}
			}
			else
			{
				var cam = (currentMode == eMode.ExternalCameraInUse) ? ActiveExternalCamera : m_CineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;
				
				var helper = cam.GetComponent<CinemachineHelper>();
				if (helper)
				{
					helper.UpdateVCam = true;
				}
			}
		}
		
		#region Helpers
		
		/// <summary>Checks if a vCam is active on the main camera brain</summary>
		public static bool IsCameraActive(CinemachineVirtualCamera vCam)
		{
			// Global camera mixer implementation
			if (GlobalCameraMixer.GlobalCameraMixerActive)
			{
                return GlobalCameraMixer.IsCameraActive(vCam);
			}
			else // Normal implementation
			{
				// Get the main camera brain
				CinemachineBrain brain = CinemachineCore.Instance.GetActiveBrain(0);
				// Without the mixer, only the brain's directly active vCam counts; if that is a
				// mixing camera, the result is false.
				if (brain.ActiveVirtualCamera is CinemachineVirtualCamera && vCam.Equals(brain.ActiveVirtualCamera))
				{
					return true;
				}
			}
			
			return false;
		}

		/// <summary>Return the weight of a vCam in the global camera mixer, or 0 when the mixer is not active</summary>
		public static float GetCameraWeight(CinemachineVirtualCamera vCam)
		{
			// Global camera mixer implementation
			if (GlobalCameraMixer.GlobalCameraMixerActive)
			{
				// Returns the vCam's weight within the global mixer camera.
				return GlobalCameraMixer.Instance.GetGlobalCameraMixerCam().GetWeight(vCam);
			}
			
			return 0f;
		}
		
		#endregion

		/// <summary>
		/// A Zone_3D camera cannot be replaced by another type, None and Timeline cameras are
		/// shaken directly, and Global shakes the mixer's active cameras.
		/// </summary>
		public enum eExternalCameraType { None, Path_2D, Zone_3D, DollyTrack, Global, Timeline }

		/// <summary>
		/// ExternalCameraInUse is set while an external camera is active; SideOnPathFollowingMode
		/// shakes the side-on path camera.
		/// </summary>
		public enum eMode { None, ExternalCameraInUse, ThirdPersonCamera, SideOnPathFollowingMode, TopDownMode, OrbitCamera }

		/// <summary>
		/// Styles without a fixed yaw fall back to the target's yaw in GetYaw and to 0 in
		/// GetStyleYaw.
		/// </summary>
		public enum eStyle { None, Behind, SideOn, Orbit, StaticForward, StaticBackward, StaticLeft, StaticRight }
	}
}
