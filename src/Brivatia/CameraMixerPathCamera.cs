/*
 * Marks one virtual camera's stretch of a CameraMixerPath as normalized start and end path times,
 * along with the weight mode and blend speed the path's weight update reads. It keeps a GUID-keyed
 * dictionary of blend zones, covering other path cameras with overlapping ranges and 3D camera
 * zones the range passes through. That dictionary is rebuilt lazily from the serializable
 * BlendValues list, which CameraMixerPath refills before serialization. Awake recomputes the
 * zones, and reparenting asks the owning path to rebuild its camera list. Editor handles move the
 * ends by sphere-casting a ray and snapping to the closest spline time.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
namespace brivatia
{
    /// <summary>
    /// CameraMixerPath camera component for each mix camera
    /// </summary>
    [RequireComponent(typeof(GuidComponent))]
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    public class CameraMixerPathCamera : MonoBehaviour
    {
        /// <summary>
        /// Inspector-limited to 0..1; the path's weight update treats start and end as an open
        /// interval.
        /// </summary>
        [Range(0f, 1f)]
        public float PathStartPosition;
        [Range(0f, 1f)]
        public float PathEndPosition;
        /// <summary>
        /// Used as the SmoothStep t each frame, so 0 freezes the weight and 1 jumps straight to the
        /// target.
        /// </summary>
        [Range(0f, 1f)]
        public float BlendSpeed = 0.2f;
        public bool RetainCamera;
        [HideInInspector]
        public CinemachineVirtualCamera Camera;
        public Color Colour;
        public CameraZoneVolumeArea.CameraWeightMode CameraWeightMode = CameraZoneVolumeArea.CameraWeightMode.LINEAR;
        public CameraMixerPath MixCamPath;

        /// <summary>
        /// Blend zones used to apply specific blending weights when transitioning into another camera
        /// </summary>
        public Dictionary<Guid, GlobalCameraMixer.BlendData> BlendZones
        {
            // Built once from BlendValues; two entries with the same Serialized_GUID would make
            // Dictionary.Add throw.
            get
            {
                if (m_BlendZones == null)
                {
                    m_BlendZones = new Dictionary<Guid, GlobalCameraMixer.BlendData>();

                    for (int i = 0; i < BlendValues.Count; i++)
                    {
                        m_BlendZones.Add(new Guid(BlendValues[i].Serialized_GUID), BlendValues[i]);
                    }
                }
                return m_BlendZones;
            }
            // Replaces the dictionary; BlendValues stays unchanged until the next serialization
            // pass.
            set
            {
                m_BlendZones = value;
            }
        }
        private Dictionary<Guid, GlobalCameraMixer.BlendData> m_BlendZones;


        public bool m_OverrideDefaultCameraTransition = false;
        [ConditionalHide("m_OverrideDefaultCameraTransition")]
        public CinemachineBlendDefinition.Style m_CamZoneInStyle = CinemachineBlendDefinition.Style.Linear;
        [ConditionalHide("m_OverrideDefaultCameraTransition")]
        public float m_CamInTime;

        [ConditionalHide("m_OverrideDefaultCameraTransition")]
        public CinemachineBlendDefinition.Style m_CamZoneOutStyle = CinemachineBlendDefinition.Style.Linear;
        [ConditionalHide("m_OverrideDefaultCameraTransition")]
        public float m_CamZoneOutTime;


        [HideInInspector]
        public List<GlobalCameraMixer.BlendData> BlendValues = new List<GlobalCameraMixer.BlendData>();

        private GuidComponent m_GUIDComp = null;
        private Guid m_PrevRuntimeGUID = Guid.Empty;

        public Guid GUID
        {
            get
            {
                if (m_GUIDComp == null)
                {
                    m_GUIDComp = GetComponent<GuidComponent>();

                    if (!m_GUIDComp)
                    {
                        m_GUIDComp = this.gameObject.AddComponent<GuidComponent>();
                    }
                }
                return m_GUIDComp.GetGuid();
            }
        }

        public Guid PreviousRuntimeGUID
        {
            get { return m_PrevRuntimeGUID; }
            set { m_PrevRuntimeGUID = value; }
        }

        /// <summary>
        /// Fetches the virtual camera component and overwrites the range and blend settings; blend
        /// zones are not recomputed here.
        /// </summary>
        public void UpdateData(float start, float end, Color colour, CameraMixerPath mixCamPath, float blendSpeed, CameraZoneVolumeArea.CameraWeightMode cameraWeightMode, bool updateMesh = true)
        {
            Camera = GetComponent<CinemachineVirtualCamera>();
            PathStartPosition = start;
            PathEndPosition = end;
            Colour = colour;
            MixCamPath = mixCamPath;
            BlendSpeed = blendSpeed;
            CameraWeightMode = cameraWeightMode;
        }
        void Awake()
        {
            // Depends on MixCamPath and the static 3D zone list being populated when Awake runs.
            TestForZoneIntersections();
        }
        private void OnTransformParentChanged()
        {
            if (MixCamPath)
                MixCamPath.ValidatePathCameras();
        }

        void OnValidate()
        {
        }

        /// <summary>
        /// Rebuilds the owning path's camera list when there is one.
        /// </summary>
        void UndoEventTriggered()
        {
            if (MixCamPath)
                MixCamPath.ValidatePathCameras();
        }

        /// <summary>
        /// Tests the start / end handler position to get a valid node. Uses a ray from the editor view.
        /// </summary>
        public void DragHandle(Ray ray, bool startHandle)
        {
            // Casts a 0.1-radius sphere into the shared 10-slot buffer and uses the first entry
            // filled. This requires MixCamPath and its m_PathBase.
            if (Physics.SphereCastNonAlloc(ray.origin, 0.1f, ray.direction, results) > 0)
            {
                var splinePos = results[0].point;
                if (startHandle)
                {
                    PathStartPosition = MixCamPath.m_PathBase.FindClosestSplineTime(splinePos);
                }
                else
                {
                    PathEndPosition = MixCamPath.m_PathBase.FindClosestSplineTime(splinePos);
                }
            }
        }

        /// <summary>
        /// Reused by every DragHandle call to avoid allocating hits.
        /// </summary>
        RaycastHit[] results = new RaycastHit[10];

        /// <summary>
        /// Tests the captured 3D zone list for intersections with this camera zone.
        /// Adds intersecting 3D zones to the BlendZones list.
        /// </summary>
        public void TestForZoneIntersections()
        {
            // Without an owning path, the existing blend zones are left as they are.
            if (!MixCamPath)
                return;

            var zones = GlobalCameraMixer.m_3DCameraZones;

            for (int i = 0; i < MixCamPath.m_PathCameras.Count; i++)
            {
                if (MixCamPath.m_PathCameras[i] == this)
                    continue;

                if (MixCamPath.m_PathCameras[i] == null)
                    continue;

                // Test for any overlapping path time
                if (MixCamPath.m_PathCameras[i].PathStartPosition < this.PathStartPosition && MixCamPath.m_PathCameras[i].PathEndPosition > this.PathStartPosition ||
                    MixCamPath.m_PathCameras[i].PathStartPosition < this.PathEndPosition && MixCamPath.m_PathCameras[i].PathEndPosition > this.PathEndPosition ||
                    MixCamPath.m_PathCameras[i].PathStartPosition <= this.PathStartPosition && MixCamPath.m_PathCameras[i].PathEndPosition >= this.PathEndPosition ||
                    MixCamPath.m_PathCameras[i].PathStartPosition >= this.PathStartPosition && MixCamPath.m_PathCameras[i].PathEndPosition <= this.PathEndPosition)
                {
                    // New entries are added with the flag false; existing entries keep their data.
                    if (!BlendZones.ContainsKey(MixCamPath.m_PathCameras[i].GUID))
                        BlendZones.Add(MixCamPath.m_PathCameras[i].GUID, new GlobalCameraMixer.BlendData(MixCamPath.m_PathCameras[i].GUID.ToByteArray(), false));
                }
                else
                {
                    // Cameras that no longer overlap are dropped, so repeated calls keep the
                    // dictionary in sync.
                    if (BlendZones.ContainsKey(MixCamPath.m_PathCameras[i].GUID))
                        BlendZones.Remove(MixCamPath.m_PathCameras[i].GUID);
                }
            }

            for (int i = 0; i < zones.Count; i++)
            {
                if (zones[i])
                {
                    float dist = PathEndPosition - PathStartPosition;
                    bool foundOverlap = false;

                    // Samples from PathStartPosition up to the end, stepping by 1
                    // unless the range is over 20, e.g. range 40 gives steps of 2.
                    for (float j = PathStartPosition; j <= PathEndPosition; j += dist > 20f ? dist / 20f : 1f)
                    {
                        if (Utils.PointInOBB(MixCamPath.m_PathBase.CalcFlooredSplinePosition(j), zones[i].transform))
                        {
                            if (!BlendZones.ContainsKey(zones[i].GUID))
                                BlendZones.Add(zones[i].GUID, new GlobalCameraMixer.BlendData(zones[i].GUID.ToByteArray(), false));
                            foundOverlap = true;
                            break;
                        }
                    }

                    // A zone that no sample lands in is removed from the blend zones.
                    if (!foundOverlap)
                        if (BlendZones.ContainsKey(zones[i].GUID))
                            BlendZones.Remove(zones[i].GUID);
                }
            }
        }
    }
}
