/*
 * Treats this object's transform as an oriented box whose centre is the position, whose axes come
 * from the rotation and whose full size is the scale. It tests whether points lie inside the box
 * and measures how far a player has crossed it along a chosen blend axis. On Awake it records
 * which other registered zones and path cameras overlap it, as blend entries keyed by GUID. Those
 * entries live in a dictionary at run time and are copied into a serialized list before
 * serialization, and the dictionary is rebuilt lazily from that list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
    [RequireComponent(typeof(GuidComponent))]
    public class CameraZone3D : MonoBehaviour, ISerializationCallbackReceiver
    {
        //hacky ref to virtual cam to test activateness
        public Cinemachine.CinemachineVirtualCamera m_Camera;
        //hacky ref to virtual cam to test activateness

        // New Blending motorway which doesnt use tag swapping anymore but Also doesnt work
        [SerializeField, HideInInspector]
        private List<GlobalCameraMixer.BlendData> m_BlendValues;
        /// <summary>
        /// Never returns null: a missing list is replaced by an empty one on first access.
        /// </summary>
        public List<GlobalCameraMixer.BlendData> BlendValues { get { if (m_BlendValues == null) m_BlendValues = new List<GlobalCameraMixer.BlendData>(); return m_BlendValues; } }
        Dictionary<Guid, GlobalCameraMixer.BlendData> m_BlendZones;
        public Dictionary<Guid, GlobalCameraMixer.BlendData> BlendZones
        {
            get
            {
                // Built on first access from the serialized list, with one entry per stored GUID.
                // Dictionary.Add throws if two stored entries share a GUID.
                if (m_BlendZones == null)
                {
                    m_BlendZones = new Dictionary<Guid, GlobalCameraMixer.BlendData>();
                    for (int i = 0; i < BlendValues.Count; ++i)
                        m_BlendZones.Add(new Guid(BlendValues[i].Serialized_GUID), BlendValues[i]);
                }
                return m_BlendZones;
            }
            set
            {
                // Assigning null makes the next get rebuild the dictionary from BlendValues.
                m_BlendZones = value;
            }
        }
        // New Blending motorway which doesnt use tag swapping anymore but Also doesnt work
        public Color m_ZoneColour = ColourLibrary.White.Parchment;

        GuidComponent m_GUIDComp;
        public Guid GUID
        {
            get
            {
                // Cached on first use. If the object has no GuidComponent, one is added, so
                // reading GUID can change the object's components.
                if (m_GUIDComp == null)
                {
                    m_GUIDComp = GetComponent<GuidComponent>();
                    if (!m_GUIDComp)
                        m_GUIDComp = gameObject.AddComponent<GuidComponent>();
                }
                return m_GUIDComp.GetGuid();
            }
        }

        /// <summary>
        /// These are bit flags, so more than one axis can be set. The gizmo draws one arrow per set
        /// bit, while BlendDirectionToInt picks a single axis.
        /// </summary>
        [FlagsAttribute]
        public enum BLEND_DIRECTION
        {
            X = 1 << 0,
            Y = 1 << 1,
            Z = 1 << 2,
        };
        [HideInInspector]
        public bool m_RetainCamera;
        [EnumFlagsAttribute]
        public BLEND_DIRECTION m_BlendDirection = BLEND_DIRECTION.X;

        public bool m_OverrideDefaultCameraTransition;
        [ConditionalHideAttribute("m_OverrideDefaultCameraTransition")]
        public float m_CamInTime;
        [ConditionalHideAttribute("m_OverrideDefaultCameraTransition")]
        public float m_CamZoneOutTime;
        [ConditionalHideAttribute("m_OverrideDefaultCameraTransition")]
        public Cinemachine.CinemachineBlendDefinition.Style m_CamZoneInStyle = Cinemachine.CinemachineBlendDefinition.Style.Linear;
        [ConditionalHideAttribute("m_OverrideDefaultCameraTransition")]
        public Cinemachine.CinemachineBlendDefinition.Style m_CamZoneOutStyle = Cinemachine.CinemachineBlendDefinition.Style.Linear;

        // Use this for initialization
        void Awake()
        {
            // With no camera assigned, the first virtual camera found under the parent is used; it
            // may sit on the parent itself or on a sibling.
            if (!m_Camera)
                m_Camera = transform.parent.GetComponentInChildren<Cinemachine.CinemachineVirtualCamera>();
            // Only zones and paths already in GlobalCameraMixer's lists at this moment are tested;
            // later additions are considered only when this runs again.
            TestForZoneIntersections();
        }

        /// <summary>
        /// Moves the point into the box's local frame by subtracting the position and undoing the
        /// rotation. Each axis is then compared with half of localScale, so a parent's scale is not
        /// counted. Points lying exactly on a face count as inside.
        /// </summary>
        public bool IsInside(Vector3 position, bool isDebug = false, bool allowFor2DP = false)
        {

            // calc object pos to box
            position -= this.transform.position;
            // cal world pos to local
            Vector3 posLocal = Quaternion.Inverse(this.transform.rotation) * position;

            // For example, a localScale of (4,2,6) gives half extents of (2,1,3), and a local
            // point at (2.5,0,0) fails on X.
            Vector3 scaledExtents = this.transform.localScale * 0.5f;

            if (posLocal.x < -scaledExtents.x || posLocal.x > scaledExtents.x)
            {
                //this check is here for when u under the floor, and try to zone transition with 2 zones above and below, we do some floor-y checkin because we ignore the other argument for "inatorway" fns in some cases eg when under the floor
                //4/12/19 if this creates a bug sorry its here because of zone-running 2d overlaps, why have zone running 2d overlaps ? what justifies that?
                //6/01/20 Ahh I remember, is because u underground on the floor, we do a hacky check that is : "are we on the floor 3d volume" but we ignore what u r already on the 3d floor volume as it is
                // MoveZoneTransitionBug

                bool is2DP_XCheck = Mathf.Abs(posLocal.x) - Mathf.Abs(scaledExtents.x) < 0.01f;
                // With allowFor2DP set, a point outside on this axis still passes if its absolute
                // coordinate exceeds the half extent by less than 0.01. With a half extent of 2, x
                // = 2.005 passes and x = 2.02 returns false.
                if (allowFor2DP && is2DP_XCheck)
                {
                }
                else
                {
                    return false;
                }
            }
            if (posLocal.y < -scaledExtents.y || posLocal.y > scaledExtents.y)
            {
                // Y gets the same 0.01 allowance as X.
                bool is2DP_YCheck = Mathf.Abs(posLocal.y) - Mathf.Abs(scaledExtents.y) < 0.01f;
                if (allowFor2DP && is2DP_YCheck)
                {
                }
                else
                {
                    return false;
                }
            }
            if (posLocal.z < -scaledExtents.z || posLocal.z > scaledExtents.z)
            {
                // Z gets the same 0.01 allowance as X.
                bool is2DP_ZCheck = Mathf.Abs(posLocal.z) - Mathf.Abs(scaledExtents.z) < 0.01f;
                if (allowFor2DP && is2DP_ZCheck)
                {
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public void GetBoundryWorldPositions(ref Vector3 upperRight, ref Vector3 lowerRight, ref Vector3 lowerLeft, ref Vector3 upperLeft, bool XZ = true)
        {
            // Corners of a unit square at half size are passed through TransformPoint, so scale,
            // rotation and position all apply. In XZ mode they are the corners of the box's
            // horizontal mid-section, with upper meaning +forward and right meaning +right.
            if (XZ)
            {
                upperRight = transform.TransformPoint(((Vector3.forward + Vector3.right) / 2.0f));
                upperLeft = transform.TransformPoint(((Vector3.forward - Vector3.right) / 2.0f));
                lowerRight = transform.TransformPoint(((-Vector3.forward + Vector3.right) / 2.0f));
                lowerLeft = transform.TransformPoint(((-Vector3.forward + -Vector3.right) / 2.0f));
            }
            else
            {
                /*This is a hack implementation for yz edgepoints negative and positive*/
                upperRight = transform.TransformPoint(((-Vector3.up + Vector3.right) / 2.0f));
                // In this mode the corners lie in the local XY plane at z = 0, with upper taken as
                // -up and lower as +up.
                upperLeft = transform.TransformPoint(((-Vector3.up - Vector3.right) / 2.0f));
                lowerRight = transform.TransformPoint(((Vector3.up + Vector3.right) / 2.0f));
                lowerLeft = transform.TransformPoint(((Vector3.up - Vector3.right) / 2.0f));
            }
        }

        void OnDrawGizmosSelected()
        {
            Color debugColour = m_ZoneColour;
            // The gizmo matrix includes the lossy scale, so the unit cube drawn at the origin
            // covers the zone as rendered. IsInside, by contrast, uses localScale.
            Gizmos.matrix = Matrix4x4.TRS(
                transform.position, transform.rotation, transform.lossyScale
            );
            debugColour.a = 0.4f;
            Gizmos.color = debugColour;
            Gizmos.DrawCube(Vector3.zero, Vector3.one);
            DrawCameraBlendArrowDirection();
        }

        private void DrawCameraBlendArrowDirection()
        {
            // Each set flag draws one arrow through the centre along that local axis. Its ends are
            // offset by half of the axis direction, scaled component by component by lossyScale.
            if (((int)m_BlendDirection & (int)BLEND_DIRECTION.X) > 0)
                DebugManager.DrawArrow(transform.position + Vector3.Scale(-transform.right, transform.lossyScale) * 0.5f, transform.position + Vector3.Scale(transform.right, transform.lossyScale) * 0.5f, m_ZoneColour, 0f, true, false);
            if (((int)m_BlendDirection & (int)BLEND_DIRECTION.Y) > 0)
                DebugManager.DrawArrow(transform.position + Vector3.Scale(-transform.up, transform.lossyScale) * 0.5f, transform.position + Vector3.Scale(transform.up, transform.lossyScale) * 0.5f, m_ZoneColour, 0f, true, false);
            if (((int)m_BlendDirection & (int)BLEND_DIRECTION.Z) > 0)
                DebugManager.DrawArrow(transform.position + Vector3.Scale(-transform.forward, transform.lossyScale) * 0.5f, transform.position + Vector3.Scale(transform.forward, transform.lossyScale) * 0.5f, m_ZoneColour, 0f, true, false);
        }

        /// <summary>
        /// Brings BlendZones in line with the current overlaps. Other zones whose boxes overlap
        /// this one in the SAT test, and path cameras whose path passes through the box, are added
        /// with a 0.1 linear blend. Those that no longer overlap are removed. Entries already
        /// present are kept as they are, not replaced.
        /// </summary>
        public void TestForZoneIntersections()
        {
            List<CameraZone3D> allZones = GlobalCameraMixer.m_3DCameraZones;
            List<CameraMixerPath> allPaths = GlobalCameraMixer.m_2DCameraPaths;

            for (int i = 0; i < allZones.Count; ++i)
            {
                // Skips itself and null entries; Unity's == also treats destroyed objects as null.
                if (allZones[i] == this || allZones[i] == null) continue;

                if (Utils.SAT_OBBvsOBB_OverlapTest(transform, allZones[i].transform))
                {
                    // Zone entries take this zone's blend direction, while path camera entries
                    // below always use X.
                    if (!BlendZones.ContainsKey(allZones[i].GUID))
                        BlendZones.Add(allZones[i].GUID, new GlobalCameraMixer.BlendData(allZones[i].GUID.ToByteArray(), false, 0.1f, GlobalCameraMixer.BLEND_TYPE.LINEAR, m_BlendDirection));
                }
                else
                {
                    if (BlendZones.ContainsKey(allZones[i].GUID))
                        BlendZones.Remove(allZones[i].GUID);
                }
            }

            for (int i = 0; i < allPaths.Count; ++i)
            {
                for (int j = 0; j < allPaths[i].m_PathCameras.Count; ++j)
                {
                    CameraMixerPathCamera pathZone = allPaths[i].m_PathCameras[j];
                    if (pathZone == null) continue;

                    // The path range is sampled in 20 steps, giving 21 points from start to end
                    // inclusive; for example, start 0.2 and end 0.6 step by 0.02. If end is below
                    // start, the loop never runs and any existing entry is removed.
                    float increments = (pathZone.PathEndPosition - pathZone.PathStartPosition);
                    bool setTag = false;
                    // A start equal to the end makes the step zero, so only one sample is taken.
                    for (float i_time = pathZone.PathStartPosition; i_time <= pathZone.PathEndPosition; i_time += increments / 20.0f)
                    {
                        if (Utils.PointInOBB(allPaths[i].m_PathBase.CalcFlooredSplinePosition(i_time), transform))
                        {
                            if (BlendZones.ContainsKey(pathZone.GUID) == false)
                            {
                                BlendZones.Add(pathZone.GUID, new GlobalCameraMixer.BlendData(pathZone.GUID.ToByteArray(), false, 0.1f, GlobalCameraMixer.BLEND_TYPE.LINEAR, BLEND_DIRECTION.X));
                            }
                            // The first inside sample is enough to keep or add the entry, so
                            // sampling stops there.
                            setTag = true;
                            break;
                        }
                        // Without this break, a zero step would never advance the loop.
                        if (increments == 0) break;
                    }

                    // Only a path camera with no sampled point inside the box loses its entry.
                    if (!setTag)
                    {
                        if (BlendZones.ContainsKey(pathZone.GUID))
                            BlendZones.Remove(pathZone.GUID);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the length of the first sampled run of path positions inside this box, with the
        /// same 21-point sampling as above.
        /// </summary>
        public float PathOverlapDistance(CameraMixerPathCamera pathZone, out float startOverlapTime, out float endOverlapTime)
        {
            float distance = 0;
            startOverlapTime = 0;
            endOverlapTime = 0;
            bool overlapFound = false;
            float increments = (pathZone.PathEndPosition - pathZone.PathStartPosition);

            // For example, with a range from 0 to 1 stepping by 0.05, a path that is inside from
            // 0.30 and first outside at 0.55 gives start 0.30, end 0.55 and a distance of 0.25.
            for (float i_time = pathZone.PathStartPosition; i_time <= pathZone.PathEndPosition; i_time += increments / 20.0f)
            {
                if (Utils.PointInOBB(pathZone.MixCamPath.m_PathBase.CalcFlooredSplinePosition(i_time), transform))
                {
                    overlapFound = true;
                    if (startOverlapTime == 0)
                        startOverlapTime = i_time;
                    else
                        continue;
                }
                else if (startOverlapTime > 0)
                {
                    endOverlapTime = i_time;
                    distance = i_time - startOverlapTime;
                    // Breaking at the first exit means any later run back inside the box is not
                    // counted.
                    break;
                }
                if (increments == 0) break;
            }
            // With no exit found the overlap is taken to reach 1; with no overlap at all this
            // returns 0.
            if (overlapFound && endOverlapTime == 0)
            {
                endOverlapTime = 1;
                distance = 1 - startOverlapTime;
            }

            return distance;
        }

        /// <summary>
        /// Maps a flag set to a single axis index, checking X first, then Y, then Z. For example,
        /// Y|Z gives 1, and an empty set also gives 0.
        /// </summary>
        public static int BlendDirectionToInt(BLEND_DIRECTION blendDir)
        {
            if (((int)blendDir & (int)BLEND_DIRECTION.X) > 0)
                return 0;
            if (((int)blendDir & (int)BLEND_DIRECTION.Y) > 0)
                return 1;
            if (((int)blendDir & (int)BLEND_DIRECTION.Z) > 0)
                return 2;
            return 0;
        }

        /// <summary>
        /// Calculates the players current zone blend percentage based on their current position in 3d volume
        /// </summary>
        /// <param name="playerPos"></param>
        /// <returns></returns>
        public float CalculatePlayerPercInZone(Vector3 playerPos)
        {
            Vector3 vec1 = Vector3.zero, vec2 = Vector3.zero, vec3 = Vector3.zero, vec4 = Vector3.zero;

            // For the X and Z cases, heights are dropped so that distances are measured in the
            // horizontal plane.
            Vector3 playerPosClean = playerPos;

            playerPosClean.y = 0;

            if (m_BlendDirection == BLEND_DIRECTION.X)
            {
                // For X, vec1–vec2 is the +right face and vec3–vec4 the -right face, both
                // flattened to y = 0.
                vec1 = transform.position + transform.right * transform.lossyScale.x * 0.5f + transform.forward * transform.lossyScale.z * 0.5f;
                vec2 = transform.position + transform.right * transform.lossyScale.x * 0.5f - transform.forward * transform.lossyScale.z * 0.5f;

                vec3 = transform.position - transform.right * transform.lossyScale.x * 0.5f + transform.forward * transform.lossyScale.z * 0.5f;
                vec4 = transform.position - transform.right * transform.lossyScale.x * 0.5f - transform.forward * transform.lossyScale.z * 0.5f;

                vec1.y = 0;
                vec2.y = 0;
                vec3.y = 0;
                vec4.y = 0;
            }
            else if (m_BlendDirection == BLEND_DIRECTION.Z)
            {
                // For Z, the same four corners are paired as vec1–vec3 on the +forward face and
                // vec2–vec4 on the -forward face.
                vec1 = transform.position + transform.right * transform.lossyScale.x * 0.5f + transform.forward * transform.lossyScale.z * 0.5f;
                vec2 = transform.position + transform.right * transform.lossyScale.x * 0.5f - transform.forward * transform.lossyScale.z * 0.5f;

                vec3 = transform.position - transform.right * transform.lossyScale.x * 0.5f + transform.forward * transform.lossyScale.z * 0.5f;
                vec4 = transform.position - transform.right * transform.lossyScale.x * 0.5f - transform.forward * transform.lossyScale.z * 0.5f;

                vec1.y = 0;
                vec2.y = 0;
                vec3.y = 0;
                vec4.y = 0;
            }
            else if (m_BlendDirection == BLEND_DIRECTION.Y)
            {
                // For Y, only the top and bottom centres are needed; the calculation below uses
                // only the top one.
                vec1 = transform.position + transform.up * transform.lossyScale.y * 0.5f;
                vec2 = transform.position - transform.up * transform.lossyScale.y * 0.5f;
            }

            if (m_BlendDirection == BLEND_DIRECTION.X)
            {
                float distUp = Vector3.Distance(playerPosClean, Utils.NearestPointOnLine(vec1, vec2, playerPosClean, false));
                float distDown = Vector3.Distance(playerPosClean, Utils.NearestPointOnLine(vec3, vec4, playerPosClean, false));
                // The distance to the nearer face is divided by the width, and flipped when the
                // +right face is nearer. With a width of 10, a player 3 from -right gives 0.3, and
                // a player 2 from +right gives 1 - 0.2 = 0.8. The value runs from 0 at -right to 1
                // at +right.
                float blendPerc = (distUp < distDown ? distUp : distDown) / transform.lossyScale.x;
                if (distUp < distDown)
                    blendPerc = 1 - blendPerc;
                return Mathf.Clamp01(blendPerc);
            }
            else if (m_BlendDirection == BLEND_DIRECTION.Z)
            {
                float distUp = Vector3.Distance(playerPosClean, Utils.NearestPointOnLine(vec1, vec3, playerPosClean, false));
                float distDown = Vector3.Distance(playerPosClean, Utils.NearestPointOnLine(vec2, vec4, playerPosClean, false));
                // This works the same way as X but across the depth, running from 0 at the
                // -forward face to 1 at the +forward face.
                float blendPerc = (distUp < distDown ? distUp : distDown) / transform.lossyScale.z; ;
                if (distUp < distDown)
                    blendPerc = 1 - blendPerc;
                return Mathf.Clamp01(blendPerc);
            }
            else
            {
                // Measured from the top face using the player's real height: 1 at the top and 0
                // one full box height away. For example, a height of 4 with the player 1 below the
                // top gives 0.75. The distance is absolute, so points above the top fall off too.
                float distY = Mathf.Abs((vec1.y - playerPos.y));
                float distOuter = transform.lossyScale.y;
                return Mathf.Clamp01(1 - (distY / distOuter));
            }
        }

        // Called at build, run this only on zones
        public void OnBeforeSerialize()
        {
            // Although it runs on each zone being serialized, this refreshes every zone in the
            // scene, copying each dictionary's values into its serialized list so the GUID-keyed
            // blend data is saved.
            List<CameraZone3D> allZones = UnityUtils.FindAllComponentsInScene<CameraZone3D>(true);
            for (int i = 0; i < allZones.Count; ++i)
            {
                if (!allZones[i])
                    continue;
                if (allZones[i].BlendZones == null)
                    continue;

                // Clearing first leaves the list holding exactly the dictionary's current values.
                allZones[i].BlendValues.Clear();
                foreach (var item in allZones[i].BlendZones)
                {
                    allZones[i].BlendValues.Add(item.Value);
                }
            }
        }

        /// <summary>
        /// Nothing is needed here, because BlendZones rebuilds itself from BlendValues on first
        /// access.
        /// </summary>
        public void OnAfterDeserialize() { }
    }
}
