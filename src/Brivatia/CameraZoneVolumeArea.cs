/*
 * Blends camera zones into one Cinemachine mixing camera according to where a target stands inside
 * their cuboid shapes. Each frame, unless the global camera mixer is active, Update finds the
 * target, CalculateEncapsulatingShapes records which zone shapes hold it, UpdateCameraBoundries
 * flattens the overlap of those shapes onto one plane and walks its outline into ZoneLine edges,
 * each tagged with the zones whose shapes contain a point just beside it, and UpdateZoneWeighting
 * turns the target's distances to those edges into zone weights eased into the mixer. These steps
 * share several lists, so they must run in that order. Static helpers build zones, shapes and
 * cameras from code.
 */
using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using Cinemachine.Utility;
using Brivatia.GameLogic.AppManagerSomerville;

namespace brivatia
{
    public class CameraZoneVolumeArea : MonoBehaviour
    {
        #region Editable Member Data (Editor Accessable)
        /// <summary>
        /// Chooses the plane the volume is flattened onto: with XZ the y axis is collapsed to one
        /// height, with XY the z axis is collapsed instead.
        /// </summary>
        public enum VolumeDimension { XY, XZ };
        /// <summary>
        /// AVERAGE gives every active zone an equal share, LINEAR weights a zone by the target's
        /// closeness to the outline edges tagged with it, and CUT overrides blending so that one
        /// CUT zone gets full weight and the switch is reported as a cut.
        /// </summary>
        public enum CameraWeightMode { AVERAGE, LINEAR, CUT }
        public VolumeDimension        m_VolumeDimension         = VolumeDimension.XZ;
        [HideInInspector]
        public ShapeCuboid            m_CameraVolumeArea;
        /// <summary>
        /// Whatever is assigned here in the inspector is discarded in Awake and rebuilt from the
        /// CameraZoneBase components found under this transform.
        /// </summary>
        public List<CameraZoneBase>   m_Zones                   = new List<CameraZoneBase>();
        public Color?                 NextZoneColour            = Color.white;
        // Hide this as its a summary of the zone components
        [HideInInspector]
        public Color                  TotalBlendedColour        = Color.white;
        /// <summary>
        /// Filled from this GameObject in Awake when left unassigned; every zone camera is weighted
        /// through it.
        /// </summary>
        private CinemachineMixingCamera m_MixingCamera          = null;

        /// <summary>
        /// When null, Update looks up the player entity each frame and skips all work until one is
        /// found.
        /// </summary>
        public Transform              m_Target                  = null;
        /// <summary>
        /// When true, zones that lose the target keep their current mixer weight, and the mixing
        /// camera is not deactivated when no zone is active.
        /// </summary>
        public bool                   m_RetainCamera            = false;
        public bool                   m_SaveVCamsDuringPlay     = true;
        #endregion

        #region Underlying Member Data
        /// <summary>
        /// Edges of the flattened outline, rebuilt by UpdateCameraBoundries and read by the
        /// weighting pass.
        /// </summary>
        List<ZoneLine>                m_ZoneLines               = new List<ZoneLine>();
        /// <summary>
        /// Zones with at least one shape holding the target this frame; cleared and refilled by
        /// CalculateEncapsulatingShapes.
        /// </summary>
        List<CameraZoneBase>          m_ActiveZones             = new List<CameraZoneBase>();
        /// <summary>
        /// Kept across frames and updated incrementally, so a shape stays listed until a later scan
        /// finds it no longer holds the target.
        /// </summary>
        List<ShapePrimitive>          m_EncapsulatingShapes     = new List<ShapePrimitive>();
        /// <summary>
        /// Vertices of the overlap region, each moved onto the shared plane height so that equal
        /// points are not listed twice.
        /// </summary>
        List<Vector3>                 m_BoundryPoints           = new List<Vector3>();
        /// <summary>
        /// One distance per entry of m_ZoneLines, in the same order, so an index into one list is
        /// valid for the other.
        /// </summary>
        List<float>                   m_TargetToZoneDistances   = new List<float>();
        List<Vector3>                 m_IntersectPoints         = new List<Vector3>();

        /// <summary>
        /// Reusable four-corner buffers in the order upper right, lower right, lower left, upper
        /// left; m_BoundryBounds holds the shape being walked and m_TempBoundryBounds the shape it
        /// is tested against.
        /// </summary>
        List<Vector3>                 m_BoundryBounds           = new List<Vector3> { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
        List<Vector3>                 m_TempBoundryBounds       = new List<Vector3> { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
        /// <summary>
        /// Filled by reference from GetBoundryWorldPositions before being copied into
        /// m_BoundryBounds.
        /// </summary>
        Vector3                       m_UpperRight;
        Vector3                       m_UpperLeft; 
        Vector3                       m_LowerRight;
        Vector3                       m_LowerLeft;

        /// <summary>
        /// Reset at the start of each Update and set when a CUT zone decides the weights, so the
        /// camera manager only hears of a cut on that frame.
        /// </summary>
        private bool m_CameraCut = false;
        /// <summary>
        /// The CUT zone chosen when several CUT zones are active at once; kept between frames so
        /// the choice does not flip while it stays active.
        /// </summary>
        private CameraZoneBase m_CutZone = null;
        #endregion

        #region Native Unity Member Functions
        /// <summary>
        /// Duplicates are not filtered; the null pruning after the add also removes entries for
        /// zone objects that have been destroyed.
        /// </summary>
        public void AddZone(CameraZoneBase zone)
        {
            m_Zones.Add(zone);
            m_Zones.RemoveAll(item => item == null);
        }

        public int ZoneCount()
        {
            return m_Zones.Count;
        }

        /// <summary>
        /// Reset must run first so no state from an earlier activation leaks into the first Update.
        /// </summary>
        private void Awake()
        {
            Reset();
            if (m_MixingCamera == null)
                m_MixingCamera = GetComponent<CinemachineMixingCamera>();
            // Clearing before SetupZoneCameras means the zone list always matches the children
            // found at this point, even if the inspector list held other zones.
            m_Zones.Clear();
            SetupZoneCameras();
            // The mixer and each zone camera start at the inactive priority; the camera manager
            // raises the mixer only once a zone is active.
            m_MixingCamera.Priority = CameraManager.InactiveCameraPriority;
            foreach (var zone in m_Zones)
            {
                if (zone.ZoneCamera != null)
                {
                    zone.ZoneCamera.m_Priority = CameraManager.InactiveCameraPriority;
                    var  helper = zone.ZoneCamera.GetComponent<CinemachineHelper>();
                    if (helper)
                    {
                        helper.RecordVCam = true;
                    }
                }
            }
            // Zeroing every weight means a zone fades in from nothing the first time the target
            // enters it.
            foreach (var zone in m_Zones)
                m_MixingCamera.SetWeight(zone.ZoneCamera, 0.0f, false);
        }

        /// <summary>
        /// Returns without change when there are no zone children. A zone with no camera assigned
        /// falls back to a direct child of this transform named "vCam " followed by the zone's
        /// name; when that is absent too, an error is logged and the zone stays in the list without
        /// a camera.
        /// </summary>
        void SetupZoneCameras()
        {
            var zoneList = transform.GetComponentsInChildren<CameraZoneBase>();
            if (zoneList.Length == 0)
                return;
            foreach (CameraZoneBase zone in zoneList)
            {
                // The shape collection is initialised before the zone is registered, so later
                // scans can read its shape list.
                zone.InitShapeCollection();
                AddZone(zone);
                if (!zone.ZoneCamera)
                {
                    var tr = transform.Find("vCam " + zone.name);
                    if (tr)
                    {
                        var vCam = tr.GetComponent<CinemachineVirtualCamera>();
                        if (vCam != null)
                        {
                            zone.ZoneCamera = vCam;
                            continue;
                        }
                    }
                    Debug.LogError("No Camera Found For: " + zone.name + ", Fix It!");
                }
            }
        }

        /// <summary>
        /// Skips all work while GlobalCameraMixer reports itself active, leaving the mixer weights
        /// as they were.
        /// </summary>
        void Update()
        {
            m_CameraCut = false;
            if (!GlobalCameraMixer.GlobalCameraMixerActive)
            {
                // if we have no target try finding one, if null here then just escape until there is a target
                if (m_Target == null)
                {
                    UpdateTargetPosition();
                    if (m_Target == null) return;
                }

                // Order matters: the boundary walk reads the shapes recorded here, and the
                // weighting reads the boundary points and zone lines the walk produces.
                CalculateEncapsulatingShapes();
                UpdateCameraBoundries(m_VolumeDimension == VolumeDimension.XZ);
                UpdateZoneWeighting();
            }
        }
        #endregion

        #region Calculated per Frame per Target Member Functions
        public void UpdateTargetPosition()
        {
                if(m_Target == null)
                {
                    m_Target = (AppManagerSomerville.Helper_PlayerEntity != null) ? AppManagerSomerville.Helper_PlayerEntity.transform : null;
                }
        }

        /// <summary>
        /// A zone's shapes are tested in list order. Shapes before the first one holding the target
        /// are removed from the encapsulating list, that first shape is added, and every shape
        /// after it is removed, so each zone contributes at most one shape. A zone with no hit is
        /// eased toward zero weight unless m_RetainCamera is set.
        /// </summary>
        public void CalculateEncapsulatingShapes()
        {
            if (m_Target == null) return;

            m_ActiveZones.Clear();
            foreach (CameraZoneBase zone in m_Zones)
            {
                // Zones without a shape collection are skipped before any cast, so they are
                // neither activated nor faded.
                if (zone == null || zone.shapeCollection == null || zone.shapeCollection.shapes == null) continue;

                List<ShapePrimitive> zShapes = zone.shapeCollection.shapes;
                bool found = false;
                for (int i = 0; i < zShapes.Count; ++i)
                {
                    // Only the first shape of a zone that holds the target is recorded. Shapes of
                    // that zone after it are dropped from the list this frame.
                    if ( (zShapes[i] as ShapeCuboid).IsInside(m_Target.position) )
                    {
                        if (!m_EncapsulatingShapes.Contains(zShapes[i]))
                            m_EncapsulatingShapes.Add(zShapes[i]);
                        m_ActiveZones.Add(zone);
                        found = true;
                        for (int k = i + 1; k < zShapes.Count; ++k)
                            m_EncapsulatingShapes.Remove(zShapes[k]);
                        break;
                    }
                    else if (m_EncapsulatingShapes.Contains(zShapes[i]))
                        m_EncapsulatingShapes.Remove(zShapes[i]);
                }
                if (!found && !m_RetainCamera)
                {
                    // SmoothStep clamps BlendSpeed to the range 0 to 1 and moves the current
                    // weight that fraction of the way along a smoothed curve each frame; for
                    // example a weight of 0.8 with BlendSpeed 0.5 becomes 0.4, while a BlendSpeed
                    // of 1 or more drops it to 0 at once.
                    m_MixingCamera.SetWeight(zone.ZoneCamera, Mathf.SmoothStep(m_MixingCamera.GetWeight(zone.ZoneCamera), 0.0f, zone.BlendSpeed));
                }
            }
        }

        /// <summary>
        /// Runs the weighting for the target and then hands the mixing camera to the camera
        /// manager, or withdraws it when no zone is active. With debug set, it also samples the
        /// overlap region on a one-unit grid and draws each sample point in the colour its
        /// weighting would give, without touching the mixer.
        /// </summary>
        public void UpdateZoneWeighting(bool debug = false)
        {
            if (m_Target == null) return;

            CameraManager camManager = null;
            // Each link of the singleton chain is checked, so a missing app manager, game status
            // or camera manager only skips activation rather than stopping the weighting.
            if (AppManagerSomerville.singleton && AppManagerSomerville.singleton.gameStatus && AppManagerSomerville.singleton.gameStatus.cameraManager)
                camManager = AppManagerSomerville.singleton.gameStatus.cameraManager;

            // Stays black for the frame when no zone is active, because only the weighting pass
            // replaces it.
            TotalBlendedColour = Color.black;
            if (m_ActiveZones.Count > 0)
            {
                CalculateTargetCameraZoneWeighting(m_Target.position, true, debug);

                if(debug)
                {
                    bool xz = m_VolumeDimension == VolumeDimension.XZ;
                    float minX = 0;
                    float maxX = 0;
                    float minY = 0;
                    float maxY = 0;
                    float minZ = 0;
                    float maxZ = 0;

                    // Finds the axis-aligned bounds of the boundary points, seeding all six limits
                    // from the first point.
                    for (int i = 0; i < m_BoundryPoints.Count; ++i)
                    {
                        if(i == 0)
                        {
                            minX = m_BoundryPoints[i].x;
                            maxX = m_BoundryPoints[i].x;
                            minY = m_BoundryPoints[i].y;
                            maxY = m_BoundryPoints[i].y;
                            minZ = m_BoundryPoints[i].z;
                            maxZ = m_BoundryPoints[i].z;
                        }
                        if (m_BoundryPoints[i].x < minX)
                            minX = m_BoundryPoints[i].x;
                        if (m_BoundryPoints[i].x > maxX)
                            maxX = m_BoundryPoints[i].x;
                        if (m_BoundryPoints[i].y < minY)
                            minY = m_BoundryPoints[i].y;
                        if (m_BoundryPoints[i].y > maxY)
                            maxY = m_BoundryPoints[i].y;
                        if (m_BoundryPoints[i].z < minZ)
                            minZ = m_BoundryPoints[i].z;
                        if (m_BoundryPoints[i].z > maxZ)
                            maxZ = m_BoundryPoints[i].z;
                    }
                    float step = 1.0f;
                    Vector3 samplePoint = Vector3.zero;

                    // The collapsed axis is fixed at the first boundary point's value so every
                    // sample lies on the same plane as the outline.
                    if (xz)
                        samplePoint.y = m_BoundryPoints.Count > 0 ? m_BoundryPoints[0].y : 0;
                    else
                        samplePoint.z = m_BoundryPoints.Count > 0 ? m_BoundryPoints[0].z : 0;

                    // With bounds from 0 to 3 the samples are 0, 1 and 2 on each axis; the upper
                    // limit itself is never sampled.
                    for (float j = minX; j < maxX; j += step)
                    {
                        samplePoint.x = j;
                        if (xz)
                            for (float k = minZ; k < maxZ; k += step)
                            {
                                samplePoint.z = k;
                                // Only samples inside every encapsulating shape are weighted, so
                                // the grid is clipped to the overlap region.
                                if (EncapsulatingShapesContainPoint(samplePoint))
                                    CalculateTargetCameraZoneWeighting(samplePoint, false, true);
                            }
                        else
                            for (float k = minY; k < maxY; k += step)
                            {
                                samplePoint.y = k;
                                if (EncapsulatingShapesContainPoint(samplePoint))
                                    CalculateTargetCameraZoneWeighting(samplePoint, false, true);
                            }
                    }
                }

                if (camManager != null && m_MixingCamera != null)
                {
                    // m_CameraCut tells the camera manager whether this frame's weights came from
                    // a CUT zone.
                    camManager.ActivateExternalCamera(m_MixingCamera, CameraManager.eExternalCameraType.Zone_3D, m_CameraCut);
                }
            }
            else if (camManager != null && m_MixingCamera != null && !m_RetainCamera)
            {
                camManager.DeactivateExternalCamera(m_MixingCamera);
            }
        }

        /// <summary>
        /// Collects the corners of each encapsulating shape that lie inside all of them, plus the
        /// points where each shape's edges cross another's edges inside all of them, which together
        /// are the vertices of the shapes' overlap. It then walks from the leftmost vertex, each
        /// time taking the vertex that needs the smallest turn from the last heading, and records
        /// each step as a ZoneLine. If no vertex is found it returns before clearing, so the lines
        /// built on an earlier frame stay in place.
        /// </summary>
        public void UpdateCameraBoundries(bool xz)
        {
            m_BoundryPoints.Clear();
            m_IntersectPoints.Clear();

            float yPos = 0.0f;

            // yPos ends as the mean height of the shapes' origins on the collapsed axis; every
            // vertex is moved to it so vertices from shapes at different heights compare as equal
            // points.
            for (int i = 0; i < m_EncapsulatingShapes.Count; ++i)
                yPos += (xz ? m_EncapsulatingShapes[i].transform.position.y : m_EncapsulatingShapes[i].transform.position.z);
            yPos /= m_EncapsulatingShapes.Count;

            for (int i = 0; i < m_EncapsulatingShapes.Count; ++i)
            {
                m_EncapsulatingShapes[i].GetBoundryWorldPositions(ref m_UpperRight, ref m_LowerRight, ref m_LowerLeft, ref m_UpperLeft, xz);
                m_BoundryBounds[0] = m_UpperRight;
                m_BoundryBounds[1] = m_LowerRight;
                m_BoundryBounds[2] = m_LowerLeft;
                m_BoundryBounds[3] = m_UpperLeft;

                for (int boundCount = 0; boundCount < 4; ++boundCount)
                {
                    // Each pair of shapes is tested once, since j starts after i; edge 3 wraps
                    // back to corner 0 to close the rectangle.
                    for (int j = i + 1; j < m_EncapsulatingShapes.Count; ++j)
                    {
                        // Cleared per test so that only the crossings from this one edge pair are
                        // copied into the boundary points.
                        m_IntersectPoints.Clear();
                        if (LineIntersectsWithBoundry(ref m_TempBoundryBounds, m_EncapsulatingShapes[j] as ShapeCuboid, m_BoundryBounds[boundCount], boundCount == 3 ? m_BoundryBounds[0] : m_BoundryBounds[boundCount + 1], yPos, ref m_IntersectPoints, xz))
                        {
                            for (int k = 0; k < m_IntersectPoints.Count; ++k)
                            {
                                var p = m_IntersectPoints[k];
                                if (xz)
                                    p.y = yPos;
                                else
                                    p.z = yPos;
                                if (!m_BoundryPoints.Contains(p))
                                    m_BoundryPoints.Add(p);
                            }
                        }
                    }
                    // A corner only belongs to the overlap when it is inside every encapsulating
                    // shape, including the one it comes from.
                    if (EncapsulatingShapesContainPoint(m_BoundryBounds[boundCount]))
                    {
                        var p = m_BoundryBounds[boundCount];
                        if (xz)
                            p.y = yPos;
                        else
                            p.z = yPos;
                        if (!m_BoundryPoints.Contains(p))
                            m_BoundryPoints.Add(p);
                    }
                }
            }
            if (m_BoundryPoints.Count == 0)
                return;

            m_ZoneLines.Clear();
            // Starting at the smallest x gives a point on the outer edge of the region, from which
            // the walk goes around it.
            Vector3 startPoint = m_BoundryPoints.Count > 0 ? m_BoundryPoints[0] : Vector3.zero;
            for (int i = 0; i < m_BoundryPoints.Count; ++i)
            {
                if (m_BoundryPoints[i].x < startPoint.x)
                {
                    startPoint = m_BoundryPoints[i];
                }
            }
            Vector3 currentPoint = Vector3.zero;

            // Makes the first reference heading point along negative z in XZ, or negative y in XY,
            // because the heading is taken as currentPoint minus forwardDir.
            Vector3 forwardDir = startPoint + (xz ? Vector3.forward : Vector3.up);
            int lineCount = 0;
            float nextLineAngle = 360;
            // On entry currentPoint is the zero vector; the first pass moves it to the start
            // point, and the loop ends when the walk arrives back there or after more than 1000
            // steps.
            while (currentPoint != startPoint)
            {
                if (lineCount == 0)
                    currentPoint = startPoint;
                int index = 0;
                Vector3 previousLineNormalised = Vector3.zero;
                nextLineAngle = 360;
                for (int i = 0; i < m_BoundryPoints.Count; ++i)
                {
                    if (currentPoint != m_BoundryPoints[i])
                    {
                        // The angle is between the last heading and the direction to the
                        // candidate, so the vertex requiring the smallest turn is chosen.
                        float angle = Vector3.Angle(Vector3.Normalize(currentPoint - forwardDir), Vector3.Normalize(m_BoundryPoints[i] - currentPoint));
                        if (angle < nextLineAngle)
                        {
                            nextLineAngle = angle;
                            index = i;
                            previousLineNormalised = Vector3.Normalize(currentPoint - forwardDir);
                        }
                    }
                }
                // After this, currentPoint minus forwardDir is the direction just travelled, which
                // becomes the reference heading for the next step.
                forwardDir = currentPoint;

                var nextPoint = m_BoundryPoints[index];
                var zoneDirection = Vector3.Normalize(nextPoint - currentPoint);
                // In XZ the z component is moved into y so the 2D perpendicular is taken in the x
                // and z plane.
                if (xz)
                    zoneDirection.y = zoneDirection.z;
                // Vector2.Perpendicular turns a direction a quarter turn anticlockwise; for an XZ
                // direction (1, 0, 0) it gives (0, 1), which the next lines rebuild as (0, plane
                // height, 1).
                Vector3 up = Vector2.Perpendicular(zoneDirection); // Up for Screen in 2D perpendicular reversed

                if (xz)
                {
                    up.z = up.y;
                    up.y = m_BoundryPoints[0].y;
                    zoneDirection.y = m_BoundryPoints[0].y;
                }
                else
                    up.z = m_BoundryPoints[0].z;

                // The edge midpoint is nudged 0.02 units to one side, chosen from the sign of the
                // turn between this edge and the previous heading, so the sample lands beside the
                // edge rather than on it.
                Vector3 zoneSampleLocationMidPoint = currentPoint + zoneDirection * Vector3.Distance(currentPoint, nextPoint) * 0.5f;
                var axis = xz ? Vector3.up : Vector3.back;
                if (Vector3.SignedAngle(zoneDirection, previousLineNormalised, axis) < 0)
                {
                    zoneSampleLocationMidPoint += up * 0.02f;
                }
                else
                {
                    zoneSampleLocationMidPoint -= up * 0.02f;
                }
                // The sample is put back on the plane height because the y of zoneDirection and up
                // were overwritten above.
                if (xz)
                    zoneSampleLocationMidPoint.y = m_BoundryPoints[0].y;
                else
                    zoneSampleLocationMidPoint.z = m_BoundryPoints[0].z;

                // The zones tagged here are those whose shapes contain the nudged midpoint; the
                // weighting uses these tags to share each edge's weight among zones.
                ZoneLine zoneLine = new ZoneLine();
                for (int i = 0; i < m_EncapsulatingShapes.Count; ++i)
                {
                    if ( (m_EncapsulatingShapes[i] as ShapeCuboid).IsInside(zoneSampleLocationMidPoint) )
                    {
                        zoneLine.Zones.Add((CameraZoneBase)m_EncapsulatingShapes[i].ownedByZone);
                    }
                }
                zoneLine.P1 = currentPoint;
                zoneLine.P2 = m_BoundryPoints[index];
                zoneLine.Normal = up;
                m_ZoneLines.Add(zoneLine);
                currentPoint = m_BoundryPoints[index];
                lineCount++;
                // Caps the walk so that it stops if it never returns to its start point.
                if (lineCount > 1000)
                    break;
            }
        }

        /// <summary>
        /// Returns true only when the point is inside every encapsulating shape, and therefore also
        /// when the list is empty.
        /// </summary>
        private bool EncapsulatingShapesContainPoint(Vector3 point)
        {
            for (int i = 0; i < m_EncapsulatingShapes.Count; ++i)
            {
                if ( !(m_EncapsulatingShapes[i] as ShapeCuboid).IsInside(point))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Loads the other shape's four corners into the given buffer and tests the segment from
        /// startPoint to endPoint against each of its edges. Crossings inside all encapsulating
        /// shapes are appended to intersectPoint, and the return value says whether any were added.
        /// </summary>
        private bool LineIntersectsWithBoundry(ref List<Vector3> boundries, ShapeCuboid shape, Vector3 startPoint, Vector3 endPoint, float midPoint, ref List<Vector3> intersectPoint, bool xz)
        {
            bool intersectionFound = false;
            var upperRight = boundries[0];
            var lowerRight = boundries[1];
            var lowerLeft = boundries[2];
            var upperLeft = boundries[3];
            shape.GetBoundryWorldPositions(ref upperRight, ref lowerRight, ref lowerLeft, ref upperLeft, xz);
            boundries[0] = upperRight;
            boundries[1] = lowerRight;
            boundries[2] = lowerLeft;
            boundries[3] = upperLeft;

            for (int i = 0; i < 4; ++i)
            {
                var point1 = boundries[i];
                var point2 = i == 3 ? boundries[0] : boundries[i + 1];
                // The result is seeded with the plane height on the collapsed axis before the
                // intersection call fills the rest.
                var result = Vector3.zero;
                if (xz)
                    result.y = midPoint;
                else
                    result.z = midPoint;

                if (Utils.FixedSizeLineIntersection(startPoint, endPoint, point1, point2, ref result, xz, true))
                {
                    if(EncapsulatingShapesContainPoint(result))
                    {
                        intersectPoint.Add(result);
                        intersectionFound = true;
                    }
                }
            }
            return intersectionFound;
        }

        /// <summary>
        /// The target is first moved onto the outline's plane through the centroid's collapsed
        /// coordinate. Each edge gets a share proportional to the inverse of the target's distance
        /// to it, normalised so that all shares sum to one. A zone's LINEAR weight is the sum of
        /// shares of the edges tagged with it, while AVERAGE and CUT weights come from zone counts
        /// alone.
        /// </summary>
        private void CalculateTargetCameraZoneWeighting(Vector3 target, bool setCameraWeights = true, bool debug = false)
        {
            var centroid = CalculateBoundryCentroid();
            if(m_VolumeDimension == VolumeDimension.XZ)
                target.y = centroid.y;
            else
                target.z = centroid.z;

            m_TargetToZoneDistances.Clear();
            float total = 0.0f;

            for (int i = 0; i < m_ZoneLines.Count; ++i)
            {
                Vector3 nearestPoint = Utils.NearestPointOnLine(m_ZoneLines[i].P1, m_ZoneLines[i].P2, target, false);
                if (setCameraWeights & debug)
                {
                    DebugManager.DrawLine(target, nearestPoint, Color.blue, true);
                } 
                float distance = Vector3.Distance(target, nearestPoint);
                m_TargetToZoneDistances.Add(distance);
                total += distance;
            }

            // For distances 1 and 3, total is 4, the terms are 4 and 4/3, and sum is 16/3, so the
            // edge shares below are 0.75 and 0.25.
            float sum = 0.0f;
            for (int i = 0; i < m_TargetToZoneDistances.Count; ++i)
            {
                sum += total / m_TargetToZoneDistances[i];
            }

            // Counts CUT zones among the active ones; any count above zero switches every active
            // zone to cut weighting.
            int cutCount = 0;
            foreach (var zone in m_ActiveZones)
            {
                cutCount += (zone.CameraWeightMode == CameraWeightMode.CUT) ? 1 : 0;
            }

            bool foundNonBlank = false;
            Color col = Color.black;
            foreach (var zone in m_ActiveZones)
            {
                if (zone == null)
                    continue;
                float weight = 0.0f;
                // Any CUT zone among the active ones overrides blending. With one CUT zone it
                // alone gets weight 1. With several, the CUT zone already chosen keeps weight 1
                // while it stays active; otherwise the first CUT zone whose mixer weight is
                // currently 0 gets 1, and the rest get 0.
                if (cutCount > 0)
                {
                    if (cutCount > 1)
                    {
                        weight = 0;
                        bool keepCut = m_CutZone != null && m_ActiveZones.Contains(m_CutZone) && m_CutZone.CameraWeightMode == CameraWeightMode.CUT;
                        // The !foundNonBlank check ensures at most one zone receives weight 1 in a
                        // frame.
                        if (zone.CameraWeightMode == CameraWeightMode.CUT && (keepCut ? zone == m_CutZone : m_MixingCamera.GetWeight(zone.ZoneCamera) == 0.0f) && !foundNonBlank)
                        {
                            weight = 1;
                            foundNonBlank = true;
                            if (setCameraWeights)
                                m_CutZone = zone;
                        }
                    }
                    else
                        weight = zone.CameraWeightMode == CameraWeightMode.CUT ? 1 : 0;
                    m_CameraCut = true;
                }
                else
                    weight = (zone.CameraWeightMode == CameraWeightMode.AVERAGE) ? (1.0f / m_ActiveZones.Count) : 0.0f;
                float LineScalar = 0;
                for (int linesCount = 0; linesCount < m_ZoneLines.Count; ++linesCount)
                {
                    if (m_ZoneLines[linesCount].Zones.Contains(zone))
                    {
                        // Adds this edge's normalised share, the inverse of its distance over the
                        // sum of all inverses.
                        LineScalar += (total / m_TargetToZoneDistances[linesCount]) / sum;
                    }
                }

                if ((zone.CameraWeightMode == CameraWeightMode.LINEAR) && cutCount == 0)
                {
                    weight += LineScalar;
                    // With a single encapsulating shape, a LINEAR zone that got no edge share is
                    // given full weight.
                    if (m_EncapsulatingShapes.Count == 1 && weight == 0)
                        weight = 1;
                }

                // The blended colour is the weight-scaled sum of the active zones' colours, used
                // by the gizmo and the debug cubes.
                col += weight * zone.BlendCameraVolumesColour;
                if (setCameraWeights)
                {
                    // Eased the same way as the fade-out in CalculateEncapsulatingShapes, so
                    // BlendSpeed is the per-frame fraction moved toward the new weight.
                    m_MixingCamera.SetWeight(zone.ZoneCamera, Mathf.SmoothStep(m_MixingCamera.GetWeight(zone.ZoneCamera), weight, zone.BlendSpeed));
                }
            }
            if (setCameraWeights)
            {
                TotalBlendedColour = col;
            }
            else if (debug)
            {
                DebugManager.DrawAxisAlignedWireCube(target, new Vector3(0.25f, 0.25f, 0.25f), col);
            }
        }
        #endregion
        #region Publicly Function Calls for Modifying Zones and Shapes

        /// <summary>
        /// The three zone editing methods below ignore an index outside m_Zones.
        /// </summary>
        public void SetZoneTransform(int index, Vector3 position, Quaternion rotation)
        {
            if (index < 0 || index >= m_Zones.Count)
                return;
            m_Zones[index].transform.SetPositionAndRotation(position, rotation);
        }

        public void ResizeAllShapes(int index, Vector3 scale)
        {
            if (index < 0 || index >= m_Zones.Count)
                return;

            // Every shape of the zone gets the same local scale.
            for (int i = 0; i < m_Zones[index].shapeCollection.shapes.Count; ++i)
                m_Zones[index].shapeCollection.shapes[i].transform.localScale = scale;
        }

        public void CentreZoneCamera(int index)
        {
            if (index < 0 || index >= m_Zones.Count)
                return;

            m_Zones[index].ZoneCamera.transform.position = m_Zones[index].transform.position;
        }

        /// <summary>
        /// Builds a zone object under parent with one cuboid shape and a virtual camera placed
        /// beside the zone under the same parent. The cuboid takes the parent's pose and a 10 by 1
        /// by 10 scale unless values are given. The zone is registered only when parent carries a
        /// CameraZoneVolumeArea; camera index 0 sets both look-at and follow targets, 1 sets
        /// look-at only, and other values set neither.
        /// </summary>
        public static CameraZoneBase CreateBlendSetup(Color colour, Transform parent, CameraDetails cameraDetails, int cameraIndex = 0, Vector3? zonePosition = null, Quaternion? zoneRotation = null, Vector3? zoneScale = null)
        {
            GameObject zone = new GameObject();
            CameraZoneBase b = zone.AddComponent<CameraZoneBase>();
            zone.transform.parent = parent;
            // Random.Range with integers excludes the upper bound, so the number is 0 to 998 and
            // D3 pads it, for example 7 becomes "007"; the same number names the camera.
            int randint = Random.Range(0, 999);
            zone.name = string.Format("Zone ({0:D3})", randint);
            zone.transform.localPosition = Vector3.zero;

            b.BlendCameraVolumesColour = colour;
            b.InitShapeCollection();

            GameObject cuboid = new GameObject("Cuboid");
            ShapeCuboid shape = cuboid.AddComponent<ShapeCuboid>();
            cuboid.transform.SetParent(zone.transform, false);
            cuboid.transform.position = (zonePosition == null) ? parent.position : zonePosition.Value;
            cuboid.transform.rotation = (zoneRotation == null) ? parent.rotation : zoneRotation.Value;
            cuboid.transform.localScale = (zoneScale == null) ? new Vector3(10, 1, 10) : zoneScale.Value;
            b.AreaCount++;
            // AreaCount is raised before naming so the first cuboid of a zone is named " Area 1".
            cuboid.name += " Area " + b.AreaCount;

            shape.debugNotInsideColour = colour;
            // Linking the shape back to its zone lets the boundary walk tag edges with the zone
            // that owns each shape.
            shape.ownedByZone = b;
            b.AddShape(shape);

            CameraZoneVolumeArea manager = parent.GetComponent<CameraZoneVolumeArea>();
            if (manager)
            {
                manager.AddZone(b);
            }

            GameObject vCam = new GameObject(string.Format("vCam ({0:D3})", randint));
            vCam.transform.parent = zone.transform.parent;
            vCam.transform.localPosition = Vector3.zero;
            var vcamera = vCam.AddComponent<CinemachineVirtualCamera>();
            vcamera.Priority = 99;
            var cinemachineTransposer = vcamera.AddCinemachineComponent<CinemachineTransposer>();
            cinemachineTransposer.m_BindingMode = (CinemachineTransposer.BindingMode)6;
            cinemachineTransposer.m_FollowOffset = Vector3.zero;
            var cinemachineComposer = vcamera.AddCinemachineComponent<CinemachineComposer>();
            cinemachineComposer.m_TrackedObjectOffset = cameraDetails.TranslatedLookAtOffset();
            // Assigning the camera directly means SetupZoneCameras does not need to find it by
            // name.
            b.ZoneCamera = vcamera;
            var helper = vCam.AddComponent<CinemachineHelper>();
            if (cameraIndex == 0 || cameraIndex == 1)
            {
                helper.lookAt = CinemachineHelper.eEntity.MainPlayerWorldLookAt;
            }
            if (cameraIndex == 0)
                helper.follow = CinemachineHelper.eEntity.MainPlayerWorld;

            return b;
        }

        /// <summary>
        /// Creates a Zone and populates the Zone data ready for shape declaration
        /// </summary>
        /// <param name="colour"> Colour Used in debug draws, when the player is inside the area the zone encapsulates.</param>
        /// <param name="parent"> Is used for setting the zone data object under, and used to getting a parent manager containing the list of zones </param>
        /// <param name="zoneName"> Explicit name of the zone, will generate a psuedo random name if zoneName is empty </param>
        /// <param name="zonePosition"> the optional local position of the zone transform, otherwise resets to 0,0,0 </param>
        /// <param name="zoneRotation"> allows for the Zone Transform rotation</param>
        /// <param name="blendSpeed"> Speed to reach the target weighting for this zone opposed to the other shapes it is weighting towards</param>
        /// <param name="cameraWeightMode"> Weighting method for generating camera blend weights</param>
        public static CameraZoneBase CreateZone(Color colour, Transform parent, string zoneName = "",   
                                            Vector3? zonePosition = null, Quaternion? zoneRotation = null, 
                                            float?   blendSpeed = null, CameraWeightMode? cameraWeightMode = null )
        {
            // Unlike CreateBlendSetup, this adds no shape or camera and does not register the zone
            // with a manager; callers must add shapes and call AddZone.
            GameObject zone = new GameObject();
            CameraZoneBase b = zone.AddComponent<CameraZoneBase>();
            zone.transform.parent = parent;
            int randint = Random.Range(0, 999);
            zone.name = zoneName.Length > 0 ? zoneName : string.Format("Zone ({0:D3})", randint);
            // A given position is set in world space, while the default is the parent's origin in
            // local space.
            if (zonePosition != null)
                zone.transform.position = zonePosition.Value;
            else
                zone.transform.localPosition = Vector3.zero;
            if (zoneRotation != null)
                zone.transform.rotation = zoneRotation.Value;
  
            if (blendSpeed != null)
                b.BlendSpeed = blendSpeed.Value;
            if (cameraWeightMode != null)
                b.CameraWeightMode = cameraWeightMode.Value;

            b.BlendCameraVolumesColour = colour;
            b.InitShapeCollection();

            return b;
        }
        #endregion

        #region Helper Functions and Data
        /// <summary>
        /// Clears every per-frame list; the zone list and the cut state are left as they are.
        /// </summary>
        public void Reset()
        {
            m_ZoneLines.Clear();
            m_ActiveZones.Clear();
            m_EncapsulatingShapes.Clear();
            m_BoundryPoints.Clear();
            m_TargetToZoneDistances.Clear();
            m_IntersectPoints.Clear();
        }

        /// <summary>
        /// Averages the boundary points; with none it divides by 1 and returns the zero vector.
        /// </summary>
        Vector3 CalculateBoundryCentroid()
        {
            Vector3 total = Vector3.zero;

            for (int i = 0; i < m_BoundryPoints.Count; ++i)
            {
                total.x += m_BoundryPoints[i].x;
                total.y += m_BoundryPoints[i].y;
                total.z += m_BoundryPoints[i].z;
            }
            total /= m_BoundryPoints.Count > 0 ? m_BoundryPoints.Count : 1;
            return total;
        }

        /// <summary>
        /// Draws the active brain's current view as a frustum in the blended zone colour, restoring
        /// the gizmo colour and matrix afterwards.
        /// </summary>
        public void OnDrawGizmosSelected()
        {
            if (!HelperEditorSettings.DebugShowShapes)
                return;

            Color orig = Gizmos.color;
            Matrix4x4 matrix = Gizmos.matrix;
            // These checks return before the gizmo state is changed, so nothing needs restoring on
            // those paths.
            if (Cinemachine.CinemachineCore.Instance == null || Cinemachine.CinemachineCore.Instance.BrainCount == 0)
                return;

            var brain = Cinemachine.CinemachineCore.Instance.GetActiveBrain(0);
            if (brain == null || !brain.CurrentCameraState.HasLookAt)
                return;
            Color col = TotalBlendedColour;
            Gizmos.color = col;

            Gizmos.matrix = Matrix4x4.TRS(brain.CurrentCameraState.FinalPosition, (brain.CurrentCameraState.FinalOrientation).Normalized(), Vector3.one);
            // The frustum is drawn in the camera's local space set by the matrix above, with a
            // fixed far distance of 20.
            Gizmos.DrawFrustum(Vector3.zero, brain.CurrentCameraState.Lens.FieldOfView, 20f, brain.CurrentCameraState.Lens.NearClipPlane, brain.OutputCamera.aspect);
            Gizmos.matrix = matrix;
            Gizmos.color = orig;
        }
        /// <summary>
        /// One edge of the flattened outline from P1 to P2; Normal is the in-plane perpendicular
        /// built during the walk, and Zones lists the zones whose shapes hold the point just beside
        /// the edge's midpoint.
        /// </summary>
        public class ZoneLine
        {
            public ZoneLine()
            {
                Zones = new List<CameraZoneBase>();
            }

            public Vector3 P1;
            public Vector3 P2;
            public Vector3 Normal;
            public List<CameraZoneBase> Zones;
        }
        #endregion
    }
}
