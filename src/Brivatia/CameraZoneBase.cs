/*
 * Activates a zone's virtual camera while the player stands inside one of the zone's cuboid
 * shapes. Update finds the player transform lazily, then tests it against every shape each frame.
 * For each shape that contains the player, it asks the game's CameraManager to switch to
 * ZoneCamera as a 2D path camera. Zones parented to a CinemachineMixingCamera skip this, because
 * Awake flags them. ZoneCamera finds itself by name when it is not assigned, and UpdateData copies
 * placement and blend settings into the zone.
 */
using Cinemachine;
using System;
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(ShapeCollection))]
    public class CameraZoneBase : ZoneBase
    {
        [HideInInspector] public Color BlendCameraVolumesColour = Color.white;

        public CameraZoneVolumeArea.CameraWeightMode CameraWeightMode = CameraZoneVolumeArea.CameraWeightMode.LINEAR;

        [Range(0, 1)]
        public float BlendSpeed = 0.2f;

        private Transform m_Target;
        private bool m_HasMixCamParent;

        [SerializeField]
        private CinemachineVirtualCamera m_ZoneCamera;

        // tries to find a camera that matches the name of the zone.
        // used to resolve zone cameras post instantiation, where we can't set them directly in the inspector
        public CinemachineVirtualCamera ZoneCamera
        {
            // A zone named "Zone 3" first looks for a GameObject called "vCam 3" and then for
            // "vCam Zone 3"; a one-word name skips the first lookup. A found camera is cached, but
            // when nothing matches, the search repeats on every read.
            get
            {
                if (m_ZoneCamera == null)
                {
                    var split = name.Split(' ');
                    if (split.Length > 1)
                    {
                        var match = GameObject.Find("vCam " + split[1]);
                        if (match)
                        {
                            m_ZoneCamera = match.GetComponent<CinemachineVirtualCamera>();
                        }
                    }

                    if (!m_ZoneCamera)
                    {
                        var match = GameObject.Find("vCam " + name);
                        if (match)
                        {
                            m_ZoneCamera = match.GetComponent<CinemachineVirtualCamera>();
                        }
                    }
                }
                return m_ZoneCamera;
            }
            set
            {
                m_ZoneCamera = value;
            }
        }
        
        private void Awake()
        {
            // Set once here, so reparenting the zone later does not change whether Update does its
            // work.
            if(transform.parent != null && transform.parent.GetComponent<CinemachineMixingCamera>() != null)
            {
                m_HasMixCamParent = true;
            }
        }

        private void Update()
        {
            if (!m_HasMixCamParent)
            {
                // A frame with no target only looks it up and returns; a destroyed player
                // transform compares equal to null, so the lookup also repeats then.
                if (m_Target == null)
                {
                    UpdateTargetPosition();
                    return;
                }

                var shapes = shapeCollection.shapes;
                for (int i = 0; i < shapes.Count; i++)
                {
                    // Every shape is read as a ShapeCuboid, so the collection is expected to hold
                    // only cuboids.
                    var cube = shapes[i] as ShapeCuboid;

                    if (cube.IsInside(m_Target.position, true, true))
                    {
                        CameraManager cm = null;
                        if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager)
                            cm = AppManagerSomerville.singleton.gameStatus.cameraManager;

                        if (cm != null && ZoneCamera != null)
                        {
                            // Requested on every frame the target is inside, once per containing
                            // cuboid, so overlapping cuboids repeat the request in the same frame.
                            cm.ActivateExternalCamera(ZoneCamera, CameraManager.eExternalCameraType.Path_2D, false, false, true, null);
                        }
                    }
                }
            }
        }

        public void UpdateTargetPosition()
        {
            if (m_Target == null)
            {
                // Stays null while no player entity exists, which keeps Update retrying.
                m_Target = AppManagerSomerville.Helper_PlayerEntity != null ? AppManagerSomerville.Helper_PlayerEntity.transform : null;
            }
        }

        public override bool IsInside(Vector3 position)
        {
            if (shapeCollection == null)
            {
                return false;
            }

            return shapeCollection.IsInside(position, false);
        }

        public override void InitShapeCollection()
        {
            base.InitShapeCollection();

            shapeCollection.SetZoneColour(this);
        }

        public void UpdateData(Color colour, Vector3 position, Quaternion rotation, float blendSpeed, CameraZoneVolumeArea.CameraWeightMode cameraWeightMode)
        {
            BlendCameraVolumesColour = colour;
            transform.position = position;
            transform.rotation = rotation;
            BlendSpeed = blendSpeed;
            CameraWeightMode = cameraWeightMode;
        }
    }
}
