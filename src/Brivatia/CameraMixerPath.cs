/*
 * Ties a path to the path cameras found under its parent. Each frame in play mode, while the
 * global mixer is inactive, it sets their weights on the attached Cinemachine mixing camera from
 * the player's time along the path. The object is identified by a GUID, and bridges store
 * neighbour paths as GUID bytes that are resolved lazily through GuidManager. ValidatePathCameras
 * rebuilds the camera list on enable and, outside play mode, drops bridges whose neighbour path or
 * node cannot be found. Before serialization, every path camera's BlendZones dictionary is
 * flattened into its serializable BlendValues list.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace brivatia
{
    [RequireComponent(typeof(GuidComponent))]
    public class CameraMixerPath : MonoBehaviour, ISerializationCallbackReceiver
    {
        public PathBase m_PathBase;
        [HideInInspector]
        public float m_PathResolution = 1f;
        float m_DefaultBlendDistance = 5f;
        [HideInInspector]
        public List<CameraMixerPathCamera> m_PathCameras = new List<CameraMixerPathCamera>();
        /// <summary>
        /// Rebuilt on every weight update: the path cameras whose range contains the player's
        /// current path time.
        /// </summary>
        List<CameraMixerPathCamera> m_ActiveCams = new List<CameraMixerPathCamera>();

        private GuidComponent m_GUIDComp = null;
        private Guid m_PrevRuntimeGUID = Guid.Empty;

        /// <summary>
        /// Caches the GuidComponent on first use and adds one if the object lacks it, so reading
        /// GUID can modify the GameObject.
        /// </summary>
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
        /// Uses the parent's name when there is a parent, otherwise the object's own name.
        /// </summary>
        public string ZoneName
        {
            get
            {
                if (transform.parent)
                    return transform.parent.name;
                return name;
            }
        }

        /// <summary>
        /// A link from one node of this path to a node of another path; the other path is kept as
        /// GUID bytes so the link survives serialization.
        /// </summary>
        [Serializable]
        public struct BridgeData
        {
            public int LocalNodeIndex;
            public int NeighbourNodeIndex;
            public byte[] ConnectedPathID;
            public float BlendSpeed;
            public GlobalCameraMixer.BLEND_TYPE BlendType;
            [HideInInspector]
            public bool DrawUI;

            private CameraMixerPath NeighbourPath;
            private Guid Guid;

            /// <summary>
            /// Builds the Guid from ConnectedPathID on first read, which needs exactly 16 bytes.
            /// Because this is a struct, the cached value lands only on the copy the getter runs
            /// on, and reading through a List indexer works on a temporary copy.
            /// </summary>
            public Guid GUID 
            { 
                get 
                {
                    if (Guid == Guid.Empty)
                        Guid = new Guid(ConnectedPathID);
                    return Guid; 
                } 
            }

            /// <summary>
            /// Returns null for an empty ID or when GuidManager cannot resolve the object;
            /// otherwise caches the path component on this copy of the struct.
            /// </summary>
            public CameraMixerPath GetNeighbourPath()
            {
                if (NeighbourPath == null)
                {
                    if (ConnectedPathID.Length == 0)
                        return null;
                    GameObject neighbourPathGO = GuidManager.ResolveGuid(new Guid(ConnectedPathID));
                    if (neighbourPathGO)
                        NeighbourPath = neighbourPathGO.GetComponent<CameraMixerPath>();
                }
                return NeighbourPath;
            }

            /// <summary>
            /// Every field is assigned before GetNeighbourPath is called, because C# requires a
            /// struct constructor to fully assign the struct before it uses its own members. New
            /// bridges default to speed 0.1 and linear blending.
            /// </summary>
            public BridgeData(int localIndex, int neighIndex, byte[] pathID, bool drawUI)
            {
                LocalNodeIndex = localIndex;
                NeighbourNodeIndex = neighIndex;
                ConnectedPathID = pathID;
                BlendSpeed = 0.1f;
                BlendType = GlobalCameraMixer.BLEND_TYPE.LINEAR;
                NeighbourPath = null;
                Guid = Guid.Empty;
                DrawUI = drawUI;
                NeighbourPath = GetNeighbourPath();
            }
        }

        [NonReorderable]
        public List<BridgeData> m_BridgeData = new List<BridgeData>();

        /// <summary>
        /// Repoints every bridge in the scene that refers to runtimeGUID at newGuid. Each element
        /// is copied, changed and written back, since changing a struct taken from a List would not
        /// change the stored element.
        /// </summary>
        static void UpdateBridgeConnectionGUIDReferences(Guid runtimeGUID, Guid newGuid)
        {
            List<CameraMixerPath> allPaths = UnityUtils.FindAllComponentsInScene<CameraMixerPath>();

            for (int pathsi = 0; pathsi < allPaths.Count; pathsi++)
            {
                for (int i = 0; i < allPaths[pathsi].m_BridgeData.Count; i++)
                {
                    if (allPaths[pathsi].m_BridgeData[i].GUID == runtimeGUID)
                    {
                        var bridge = allPaths[pathsi].m_BridgeData[i];
                        bridge.ConnectedPathID = newGuid.ToByteArray();
                        allPaths[pathsi].m_BridgeData[i] = bridge;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the bridge to this path and a mirrored one, with the node indices swapped, to the
        /// neighbour. The mirror gets drawUI false, so only one side is flagged for drawing. If
        /// this path already holds the same bridge, the method returns before the neighbour is
        /// touched.
        /// </summary>
        public void AddBridgeConnection(int localIndex, int neighIndex, Guid pathID,CameraMixerPath neighbourPath)
        {
            for (int i = 0; i < m_BridgeData.Count; i++)
            {
                if (m_BridgeData[i].GUID == pathID && m_BridgeData[i].NeighbourNodeIndex == neighIndex && m_BridgeData[i].LocalNodeIndex == localIndex)
                    return;
            }
            m_BridgeData.Add(new BridgeData(localIndex, neighIndex, pathID.ToByteArray(), true));

            for (int i = 0; i < neighbourPath.m_BridgeData.Count; i++)
            {
                if (neighbourPath.m_BridgeData[i].GUID == GUID && neighbourPath.m_BridgeData[i].NeighbourNodeIndex == neighIndex && neighbourPath.m_BridgeData[i].LocalNodeIndex == localIndex)
                    return;
            }

            neighbourPath.m_BridgeData.Add(new BridgeData(neighIndex, localIndex, GUID.ToByteArray(), false));
        }

        /// <summary>
        /// Removes every bridge starting at the given node, then every bridge in the scene that
        /// targets this path at that node. Each RemoveAt(i--) steps the index back so the element
        /// that shifts into slot i is still tested.
        /// </summary>
        public void ResetBridgeConnection(int localIndex)
        {
            for (int i = 0; i < m_BridgeData.Count; i++)
            {
                if (m_BridgeData[i].LocalNodeIndex == localIndex)
                    m_BridgeData.RemoveAt(i--);
            }

            List<CameraMixerPath> allPaths = UnityUtils.FindAllComponentsInScene<CameraMixerPath>();

            for (int pathsi = 0; pathsi < allPaths.Count; pathsi++)
            {
                for (int i = 0; i < allPaths[pathsi].m_BridgeData.Count; i++)
                {
                    if (allPaths[pathsi].m_BridgeData[i].GUID == GUID && localIndex == allPaths[pathsi].m_BridgeData[i].NeighbourNodeIndex)
                        allPaths[pathsi].m_BridgeData.RemoveAt(i--);
                }
            }

        }

        public void Init(PathBase pathBase)
        {
            m_PathBase = pathBase;
        }

        void OnValidate()
        {
        }

        /// <summary>
        /// Skipped whenever the global mixer is active, which presumably drives the weights
        /// instead.
        /// </summary>
        private void Update()
        {
            if (!GlobalCameraMixer.GlobalCameraMixerActive)
                UpdateMixingCamWeights();
        }

        void UpdateMixingCamWeights()
        {
            // Nothing happens in edit mode or without a path, so the external camera state is also
            // left alone then.
            if (!Application.isPlaying || !m_PathBase)
                return;

            // If the follower is not on this path, the list stays empty and the camera manager
            // below deactivates the mixing camera.
            m_ActiveCams.Clear();

            var follower = AppManagerSomerville.Helper_PlayerPathFollower;

            if (follower && follower.IsFollowingOrJoiningPath(m_PathBase))
            {
                float f = follower.GetLastPathTime();  // Due to Oscillation, this can often prevent a camera zone cutting in.
                // -1 means there is no last time, so the closest point on this path is used
                // instead.
                if (f == -1.0f)
                    f = follower.GetClosestPathTime(m_PathBase);

                bool bCameraCut = false;
                
                // Gather all the active cameras by checking the path values from the player
                for (int i = 0; i < m_PathCameras.Count; i++)
                    if (f > m_PathCameras[i].PathStartPosition && f < m_PathCameras[i].PathEndPosition)
                    {
                        m_ActiveCams.Add(m_PathCameras[i]);
                        if (!bCameraCut)
                            bCameraCut = m_PathCameras[i].CameraWeightMode == CameraZoneVolumeArea.CameraWeightMode.CUT;
                    }

                // Cut camera mode skips any blending so cut instantly to the active camera
                if (bCameraCut)
                {
                    // Each CUT camera whose range contains f jumps to 1, and every other camera,
                    // including blending ones, drops to 0 at once.
                    for (int i = 0; i < m_PathCameras.Count; i++)
                    {
                        if (m_PathCameras[i].CameraWeightMode == CameraZoneVolumeArea.CameraWeightMode.CUT)
                        {
                            if (f > m_PathCameras[i].PathStartPosition && f < m_PathCameras[i].PathEndPosition)
                                CineMixCam.SetWeight(m_PathCameras[i].Camera, 1f);
                            else
                                CineMixCam.SetWeight(m_PathCameras[i].Camera, 0f);
                        }
                        else
                            CineMixCam.SetWeight(m_PathCameras[i].Camera, 0f);
                    }
                }
                else
                {
                    // Go through all the camera and test for the different blend types
                    for (int i = 0; i < m_PathCameras.Count; i++)
                    {
                        if (f > m_PathCameras[i].PathStartPosition && f < m_PathCameras[i].PathEndPosition)
                        {
                            if (m_PathCameras[i].CameraWeightMode == CameraZoneVolumeArea.CameraWeightMode.AVERAGE)
                            {
                                // Eases toward an equal share, 1 / number of active cameras of any
                                // mode. Mathf.SmoothStep with BlendSpeed as t moves a fixed
                                // fraction each frame; for example, from 0 toward 0.5 with
                                // BlendSpeed 0.2, the factor 3t²−2t³ is 0.104, giving 0.052.
                                CineMixCam.SetWeight(m_PathCameras[i].Camera, Mathf.SmoothStep(CineMixCam.GetWeight(m_PathCameras[i].Camera), 1.0f / m_ActiveCams.Count, m_PathCameras[i].BlendSpeed));
                            }
                            else if (m_PathCameras[i].CameraWeightMode == CameraZoneVolumeArea.CameraWeightMode.LINEAR)
                            {
                                // camDist is the distance from f to the nearer end of the range,
                                // and start is that nearer end. For example, with range 0.2–0.6
                                // and f 0.3, camDist is 0.1, start is 0.2 and distRange is 0.4.
                                float distRange = m_PathCameras[i].PathEndPosition - m_PathCameras[i].PathStartPosition;
                                float camDist = f - m_PathCameras[i].PathStartPosition < m_PathCameras[i].PathEndPosition - f ? f - m_PathCameras[i].PathStartPosition : m_PathCameras[i].PathEndPosition - f;
                                float start = f - m_PathCameras[i].PathStartPosition < m_PathCameras[i].PathEndPosition - f ? m_PathCameras[i].PathStartPosition : m_PathCameras[i].PathEndPosition;
                                if (m_ActiveCams.Count > 1)
                                {
                                    // For each other active LINEAR camera, distRange becomes the
                                    // gap between the two cameras' nearer ends; with several such
                                    // cameras the last nonzero gap wins.
                                    for (int j = 0; j < m_ActiveCams.Count; j++)
                                    {
                                        if (!m_ActiveCams[j].Equals(m_PathCameras[i]) && m_ActiveCams[j].CameraWeightMode == CameraZoneVolumeArea.CameraWeightMode.LINEAR && f > m_ActiveCams[j].PathStartPosition && f < m_ActiveCams[j].PathEndPosition)
                                        {
                                            float opposingStart = f - m_ActiveCams[j].PathStartPosition < m_ActiveCams[j].PathEndPosition - f ? m_ActiveCams[j].PathStartPosition : m_ActiveCams[j].PathEndPosition;
                                            // Continuing the example with another camera at
                                            // 0.25–0.8: its nearer end is 0.25, so the gap is 0.05
                                            // and the target is (0.1 / 0.05) / 2 = 1. The target
                                            // is not limited to 1 here.
                                            float overlapRange = Mathf.Abs(start - opposingStart);
                                            if (overlapRange > 0f)
                                                distRange = overlapRange;
                                        }
                                    }
                                    CineMixCam.SetWeight(m_PathCameras[i].Camera, Mathf.SmoothStep(CineMixCam.GetWeight(m_PathCameras[i].Camera), (camDist / distRange) / m_ActiveCams.Count, m_PathCameras[i].BlendSpeed));
                                }
                                else
                                {
                                    // A lone active LINEAR camera simply eases toward full weight.
                                    CineMixCam.SetWeight(m_PathCameras[i].Camera, Mathf.SmoothStep(CineMixCam.GetWeight(m_PathCameras[i].Camera), 1f, m_PathCameras[i].BlendSpeed));
                                }
                            }
                        }
                        else
                        {
                            // Cameras outside their range ease toward 0 instead of cutting out.
                            CineMixCam.SetWeight(m_PathCameras[i].Camera, Mathf.SmoothStep(CineMixCam.GetWeight(m_PathCameras[i].Camera), 0f, m_PathCameras[i].BlendSpeed));
                        }
                    }
                }
            }


            // Each link of the chain is checked so that a missing singleton, game status or
            // manager skips the hand-off.
            var camMgr = AppManagerSomerville.singleton &&  AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager ? AppManagerSomerville.singleton.gameStatus.cameraManager : null;

            if (camMgr != null)
            {
                // The mixing camera is registered as a Path_2D external camera while any path
                // camera is active, and withdrawn otherwise.
                if (m_ActiveCams.Count > 0)
                    camMgr.ActivateExternalCamera(CineMixCam, CameraManager.eExternalCameraType.Path_2D);
                else
                    camMgr.DeactivateExternalCamera(CineMixCam);
            }
        }

        /// <summary>
        /// Cinemachine mix camera
        /// </summary>
        CinemachineMixingCamera m_CineMixer;
        /// <summary>
        /// Returns the field when it is set; otherwise it calls GetComponent on every access
        /// without storing the result.
        /// </summary>
        public CinemachineMixingCamera CineMixCam
        {
            get
            {
                if (m_CineMixer == null)
                    return GetComponent<CinemachineMixingCamera>();

                else
                    return m_CineMixer;
            }
        }
        private void OnEnable()
        {
            ValidatePathCameras();
        }
        /// <summary>
        /// Searches from the parent, including inactive objects, so it needs a parent and also
        /// picks up cameras under sibling objects.
        /// </summary>
        public void ValidatePathCameras()
        {
            m_PathCameras.Clear();
            // The list is cleared and refilled in full, so the order follows the hierarchy order.
            CameraMixerPathCamera[] newCams = transform.parent.GetComponentsInChildren<CameraMixerPathCamera>(true);

            foreach (var newCam in newCams)
            {
                m_PathCameras.Add(newCam);
            }
            
            for(int i=0;i<m_BridgeData.Count;i++ )
            {
                var bridgeData = m_BridgeData[i];
                var nPath = bridgeData.GetNeighbourPath();

                if ( nPath == null || nPath.m_PathBase == null)
                {
                    // if we can't find the path and we're not playing, remove the bridge.
                    if ( !Application.isPlaying )
                        m_BridgeData.RemoveAt(i--);
                }
                else if ( nPath.m_PathBase?.GetNodeWrapped(bridgeData.NeighbourNodeIndex) == null)
                {
                    // Make sure the node wrap idx exists
                    if (!Application.isPlaying )
                        m_BridgeData.RemoveAt(i--);
                }
            }
        }

        void OnDestroy()
        {
        }

        /// <summary>
        /// Returns the first camera whose inclusive range holds the spline time closest to the
        /// node's preferred position, or null.
        /// </summary>
        public CameraMixerPathCamera GetActivePathCameraForNode(PathNode node)
        {
            if ( node && m_PathBase && m_PathCameras != null)
            {
                var findTime = m_PathBase.FindClosestSplineTime(node.preferedPosition);
                for (int i = 0; i < m_PathCameras.Count; i++)
                {
                    if (findTime >= m_PathCameras[i].PathStartPosition && findTime <= m_PathCameras[i].PathEndPosition)
                        return m_PathCameras[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Covers every path camera in the scene, not just this path's. BlendZones is read before
        /// BlendValues is cleared, so a dictionary still unbuilt is first filled from the old list
        /// and its values survive the refill.
        /// </summary>
        public void OnBeforeSerialize()
        {
            List<CameraMixerPathCamera> allCams = UnityUtils.FindAllComponentsInScene<CameraMixerPathCamera>();

            for (int i = 0; i < allCams.Count; i++)
            {
                if (allCams[i] && allCams[i].BlendZones != null)
                {
                    allCams[i].BlendValues.Clear();
                    foreach (var valuePair in allCams[i].BlendZones)
                    {
                        allCams[i].BlendValues.Add(valuePair.Value);
                    }
                }
            }
        }

        public void OnAfterDeserialize()
        {
            // nothing to do here
        }
    }
}
