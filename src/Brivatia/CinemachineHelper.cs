using System;
using System.Collections.Generic;

using UnityEngine;
using Cinemachine;

namespace brivatia
{
    /// <summary>
    /// CinemachineHelper can allow specific look at and follow targets.  You can now create cameras for specific EntityBase types in the game, and override the look-at and follow systems to include these targets.
    /// </summary>
    /// <remarks>
    /// Script, when populated with camera settings, allows the camera to override the look at and follow targets with custom game assets.  
    /// 
    /// Assets are labelled with <see cref="AssetTagID"/> components, which are then used to locate the entity in the scene.  The entity is then used as the look at or follow target.
    /// 
    /// If no override is available, the default look at and follow targets are used.
    /// </remarks>
    [RequireComponent(typeof(GuidComponent))]
    [ExecuteInEditMode]
    public class CinemachineHelper : CinemachineHelperBase
    {
        [Header("CinemachineTargetGroup")]
        [Tooltip("For CinemachineTargetGroup you can override members with game assets")]
        public List<AssetTagID> overrideTargets;
        [Header("Optional Group")]
        public CinemachineTargetGroup targetGroup;

        public bool ActivateOnAwake;

        [HideInInspector]
        public int RuntimeInstanceID;

        #region settings
        /// <summary>
        /// Enum defining camera types
        /// </summary>
        /// <remarks>
        /// Custom camera type allows for user specification of the camera FOV.  Other camera types indicate the Sensor size and lens length respectively.
        /// </remarks>
        public enum eCameraType
        {
            Custom = 0,
            Medium_18mm,
            Medium_35mm,
            Medium_75mm,
            Full_18mm,
            Full_35mm,
            Full_75mm,
            Wide_18mm,
            Wide_35mm,
            Wide_75mm,
            ExtremeWide_18mm,
            ExtremeWide_35mm,
            ExtremeWide_75mm,
        }
        public eCameraType cameraPreset = eCameraType.Full_35mm;
        private eCameraType prevCameraPreset = eCameraType.Full_35mm;
        #endregion

        #region Editor settings
        public enum eEntity
        {
            None = 0,
            MainPlayerWorldLookAt,
            MainPlayerWorld,
        }

        [Header("CinemachineVirtualCamera")]
        [Tooltip("The object that the camera wants to look at (the Aim target).  If this is null, then the vcam's Transform orientation will define the camera's orientation.")]
        public eEntity lookAt = eEntity.MainPlayerWorldLookAt;
        [Tooltip("The object that the camera wants to move with (the Body target).  If this is null, then the vcam's Transform position will define the camera's position.")]
        public eEntity follow = eEntity.MainPlayerWorld;
        #endregion
        /// <summary>
        /// The GUID is read lazily from a GuidComponent, which is added if missing, and cached
        /// after the first read.
        /// </summary>
        [HideInInspector]
        public System.Guid GUID
        {
            get {
                if (m_GUID == Guid.Empty)
                {
                    var comp = GetComponent<GuidComponent>();
                    if (!comp)
                    {
                        comp = gameObject.AddComponent<GuidComponent>();
                    }

                    m_GUID = comp.GetGuid();
                }
                return m_GUID;                
            }
            set
            {
                m_GUID = value;                
            }
        }

        Guid m_GUID = Guid.Empty;

        public float groupTargetRadius = 2.0f;

        public bool RecordVCam = true;
        public bool UpdateVCam = true;

        /// <summary>
        /// Initialises the virtual camera and target group for this helper
        /// </summary>
        private void Awake()
        {
            // Cameras start at inactive priority; ActivateOnAwake raises them to active priority
            // immediately.
            virtualCamera = GetComponent<CinemachineVirtualCamera>();
            if (virtualCamera)
                virtualCamera.Priority = CameraManager.InactiveCameraPriority;
            if (virtualCamera && ActivateOnAwake)
                virtualCamera.Priority = CameraManager.ActiveCameraPriority;

            // Any lookAt value other than None or MainPlayerWorldLookAt is coerced back to the
            // default.
            if (lookAt != eEntity.MainPlayerWorldLookAt && lookAt != eEntity.None)
            {
                lookAt = eEntity.MainPlayerWorldLookAt;
            }
            // Any follow value other than None or MainPlayerWorld is coerced back to the default.
            if (follow != eEntity.MainPlayerWorld && follow != eEntity.None)
            {
                follow = eEntity.MainPlayerWorld;
            }
            prevCameraPreset = cameraPreset;
        }
        #region updates
        bool isInitialised = false;
        /// <summary>
        /// Updates the target group relative to passed time
        /// </summary>
        /// <param name="elapsed">Time in seconds since the last update</param>
        protected override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if (!AppManagerSomerville.IsGameReady)
            {
                return;
            }

            // The camera is fetched again once the game is ready, replacing whatever reference was
            // set before.
            if (!isInitialised)
            {
                isInitialised = true;
                virtualCamera = GetComponent<CinemachineVirtualCamera>();
            }

            if (virtualCamera && UpdateVCam)
            {
                OnUpdateVirtualCamera(virtualCamera);
            }

            if (targetGroup)
            {
                OnUpdateTargetGroup(targetGroup);
            }
        }

        /// <summary>
        /// Returns null when no camera helper is configured or the target is None; while not
        /// playing it returns the helper's followTransform.
        /// </summary>
        Transform GetTransform(CinemachineHelper.eEntity target, bool lookAt = false)
        {
            var settings = AppManagerSomerville.singleton.gameSettings;
            var camMgr = AppManagerSomerville.singleton.gameStatus.cameraManager;
            if (settings.currentCameraHelper && target != CinemachineHelper.eEntity.None)
            {
                switch(target)
                {
                    case CinemachineHelper.eEntity.MainPlayerWorldLookAt:
                        if (Application.isPlaying && AppManagerSomerville.IsInUse && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager)
                        {
                            // The lookAt argument selects the look-at or follow transform from the
                            // side-on camera details.
                            return lookAt ? AppManagerSomerville.singleton.gameStatus.cameraManager.GetSideOnCameraDetails().cinemachineLookAtTransform : AppManagerSomerville.singleton.gameStatus.cameraManager.GetSideOnCameraDetails().cinemachineFollowTransform;
                        }
                        return settings.currentCameraHelper.followTransform;

                    case CinemachineHelper.eEntity.MainPlayerWorld:
                        if (Application.isPlaying && AppManagerSomerville.IsInUse && AppManagerSomerville.singleton.gameStatus)
                        {
                            if (camMgr)
                            {
                                Transform targetTransform;
                                EntityComponentPathFollower followComp;
                                camMgr.GetTarget(out targetTransform, out followComp);
                                return targetTransform;
                            }
                            else
                                return AppManagerSomerville.singleton.gameSettings.currentPlayerTransform;
                        }
                        return settings.currentCameraHelper.followTransform;
                }
            }
            return null;
        }

        private void OnUpdateVirtualCamera(CinemachineVirtualCamera camera)
        {
            if (AppManagerSomerville.singleton.gameSettings.currentCameraHelper)
            {
                if(lookAt != CinemachineHelper.eEntity.None)
                    camera.m_LookAt = GetTransform(lookAt, lookAt:true);
                if(follow != CinemachineHelper.eEntity.None)
                    camera.m_Follow = GetTransform(follow);
            }
        }

        /// <summary>
        /// Populates the target group with the available objects from the entity manager
        /// </summary>
        /// <param name="group">CinemachineTargetGroup</param>
        private void OnUpdateTargetGroup (CinemachineTargetGroup group)
        {
            // An empty override list leaves the group's existing targets untouched.
            if (overrideTargets.Count == 0)
            {
                return;
            }

            // The target array is reallocated only when its length differs, so slot i always
            // matches overrideTargets[i].
            if (group.m_Targets.Length != overrideTargets.Count)
            {
                group.m_Targets = new CinemachineTargetGroup.Target[overrideTargets.Count];
            }

            for (int i = 0; i < overrideTargets.Count; ++i)
            {
                if (overrideTargets[i])
                {
                    var entity = AppManagerSomerville.singleton.gameStatus.entityManager.FindFirstEntity(overrideTargets[i]);
                    // Entries whose entity is not found keep their previous target and weight.
                    if (entity)
                    {
                        group.m_Targets[i].target = entity.CameraLookTransform;
                        group.m_Targets[i].weight = 1.0f;
                        group.m_Targets[i].radius = groupTargetRadius;
                    }
                }
            }
        }
        #endregion

        public void TriggerUpdate()
        {
            OnUpdate(Time.deltaTime);
        }
    }
}
