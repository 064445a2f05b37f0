using UnityEngine;
using System.Collections.Generic;
using System;

namespace brivatia
{
    [SelectionBase]
    [ExecuteInEditMode]
    public class PathBase : RegisteredObject
    {
        [Header("Type of Path - changes the functionality of how the path interacts with the player")]
        public ePathType m_PathType = ePathType.Standard;

        [ConditionalHide("m_PathType", (int)ePathType.Blocker)]
        public eBlockerPathDirection m_BlockerPathDirection = eBlockerPathDirection.Right;

        [ConditionalHide("m_PathType", (int)ePathType.Blocker)]
        public eBlockerPathType m_BlockerPathType = eBlockerPathType.Stop;

        [Header("Who will automatically snap to this path?")]
        public bool playerCanUsePath = true;
        public bool anyNPCCanUsePath = false;
        public List<AssetTagID> users = new List<AssetTagID>();

        public delegate void PathBaseModified();

        public event PathBaseModified OnPathBaseModified;

        // so path knows when it is clear to setup...
        private bool lastParentValid = false;
        private Vector3 lastParentPosition;
        private Quaternion lastParentRotation;

        [Header("Do we want to override camera settings whilst on path?")]
        public CameraSettings overrideCameraSettings;

        public enum eCameraMode
        {
            None = 0,
            KeepOveridesAfterLeavingPath = 1,
        };
        public eCameraMode cameraMode = eCameraMode.None;

        [Header("Width of path trigger area which will cause player to bend towards the path")]
        [Range(0, 1000)]
        public float bendTowardPathDistance = 0.5f;

        [Header("Path pull force")]
        [Range(0, 10)]
        public float pathPullForce = 1.0f;

        [Header("Do you want to increase the Y catchment of this path?")]
        [Range(0.1f, 100.0f)]
        public float extraBoundsY = 0.1f;

        [Header("If you want path to be nicely on the floor set these helper values and place your nodes above the floor")]
        public bool detectFloor;
        public LayerMask detectFloorMask;
        public float detectFloorStartUpOffset = 2.0f;
        public float maxSearchDepth = 8.0f;

        protected bool IsEditor
        {
            get { return false; }
        }

        private List<PathPoint> pathData;

        public Utils.DetectFloorData detectFloorData
        {
            get
            {
                return new Utils.DetectFloorData(detectFloorStartUpOffset, maxSearchDepth, detectFloorMask.value);
            }
        }

        public Vector3 RawPathPoints(int idx)
        {
            return pathData[idx].centre;
        }

        private float rawPathYaw(int idx)
        {
            return pathData[idx].yaw;
        }

        private float rawPathWidth(int idx)
        {
            return pathData[idx].width;
        }

        [Header("To debug the find closest point code add an object here")]
        public GameObject debugTest;

        public float debugAccuracy = 0.1f;
        public int debugIterations = 16;

        // Performance helpers
        private bool dataHasBeenGenerated = false;

        void Start()
        {
        }
        void OnEnable()
        {
        }

        public override bool DoRegister(bool register)
        {
            return RegisteredObjectManagerSingleton<PathBase>.Register(this, register);
        }

        private void DrawWithCamera(UnityEngine.Rendering.ScriptableRenderContext context, Camera camera)
        {
        }

        public bool PathIsValid
        {
            get { return runTimeSpline != null; }
        }

        [HideInInspector] public bool m_RiverPath = false;
        private bool doRecalculatePathIfParentMoves = true;

        private List<PathNode> cachedNodes;

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
            if (dataHasBeenGenerated == false || DoParentMovedCheck())
                InitialiseRuntimeData(false);
        }

        private bool DoParentMovedCheck()
        {
            bool parentMoved = false;
            if (lastParentValid == false || transform.position != lastParentPosition || transform.rotation != lastParentRotation)
                parentMoved = true;
            return parentMoved;
        }

        public void InitialiseRuntimeData(bool force)
        {
            if (force == false && Application.isPlaying == true && DoParentMovedCheck() == false)
                return;
            if (PathManager.CanInitialiseRuntimeData(this, true, force) == false)
                return;
            lastParentPosition = transform.position;
            lastParentRotation = transform.rotation;
            lastParentValid = true;
            if (cachedNodes == null)
                cachedNodes = new List<PathNode>();
            UnityUtils.FindComponentsInChildrenNonRecursive(ref cachedNodes, transform);
            for (int i = 0; i < cachedNodes.Count; i++)
                cachedNodes[i].Initialise(this);
            pathData = new List<PathPoint>();
            // Create the runtime Spline data....
            SplineBase newSpline = CreateSpline();
            runTimeSpline = newSpline;
            if (newSpline != null)
                CaclulatePathPoints();
            if (runTimeSpline != null)
            {
                SplineTotalLength = SplineDistance(0, 1, 0.01f, newSpline);

                pathRuntimeData.GenerateRuntimePathData(this, 0.1f);
            }
            if (OnPathBaseModified != null)
                OnPathBaseModified();
            dataHasBeenGenerated = true;
        }

        public float LinearDistance
        {
            get { return pathRuntimeData.TotalSampleDistance; }
        }
        public bool Optimised_FindPositionAlong(Vector3 myPosition, float ahead, out Vector3 nearestPoint, out Vector3 targetAhead, out float distanceAhead, out int originalPreviousPathNodeIndex)
        {
            return pathRuntimeData.FindPositionAlong(myPosition, ahead, out nearestPoint, out targetAhead, out distanceAhead, out originalPreviousPathNodeIndex);
        }
        public bool Optimised_FindPointAtLinearDistance(float distance, out Vector3 position)
        {
            int useless;
            return pathRuntimeData.FindPointAtLinearDistance(distance, out position, out useless);
        }
        public float Optimised_LinearPathDistance()
        {
            return pathRuntimeData.TotalSampleDistance;
        }

        public float GetStartYaw()
        {
            if (pathData.Count > 0)
                return pathData[0].yaw;
            return 0;
        }
        public float GetEndYaw()
        {
            if (pathData.Count > 0)
                return pathData[pathData.Count - 1].yaw;
            return 0;
        }

        public bool IsWithinBounds(Vector3 position)
        {
            return runTimeSpline != null ? runTimeSpline.IsWithinBounds(position) : false;
        }
        public bool IntersectsBounds(Bounds otherBounds)
        {
            return runTimeSpline == null ? false : runTimeSpline.masterBounds.Intersects(otherBounds);
        }
        public int HelperFindNodeIndex(PathNode node)
        {
            if (cachedNodes != null)
                for (int i = 0; i < cachedNodes.Count; i++)
                    if (cachedNodes[i] == node)
                        return i;
            return -1;
        }
        public int FindNodeIndexFromPoint(Vector3 point)
        {
            if (cachedNodes != null)
            {
                // find out what the nearest raw point is
                int point_raw = FindClosestRawPointInRange(point, 0, pathData.Count);
                Vector3 pos = RawPathPoints(point_raw);
                int closestNodei = -1;
                float closestNode = float.PositiveInfinity;
                for (int i = 0; i < cachedNodes.Count; i++)
                {
                    float dist = (cachedNodes[i].preferedPosition - pos).sqrMagnitude;
                    if (dist < closestNode)
                    {
                        closestNodei = i;
                        closestNode = dist;
                    }
                }
                int rawClose = FindClosestRawPointInRange(cachedNodes[closestNodei].preferedPosition, 0, pathData.Count);
                if (rawClose < point_raw)
                    closestNodei += 1;
                return closestNodei;
            }
            return -1;
        }
        public float SplineDistance(float start = 0.0f, float end = 1.0f, float sampleDistance = 0.05f, SplineBase splineBase = null)
        {
            if (splineBase != null)
                return splineBase.CalcLength(start, end, sampleDistance);
            return RuntimeSpline.CalcLength(start, end, sampleDistance);
        }
        public void AddNewNode(PathNode afterThisNode)
        {
            if (afterThisNode)
            {
                List<PathNode> nodes = new List<PathNode>();
                UnityUtils.FindComponentsInChildrenNonRecursive(ref nodes, transform);
                List<PathNode> newList = new List<PathNode>();
                for (int i = 0; i < nodes.Count; i++)
                {
                    PathNode p = nodes[i];
                    p.transform.SetParent(null);
                    newList.Add(p);
                    if (p == afterThisNode)
                    {
                        GameObject newNodeObject = new GameObject("node");
                        PathNode pn = newNodeObject.AddComponent<PathNode>();
                        newList.Add(pn);
                        if (i < nodes.Count - 1)
                        {
                            Vector3 midpoint = (nodes[i + 1].transform.position - p.transform.position) * 0.5f + p.transform.position;
                            pn.transform.position = midpoint;
                        }
                    }
                }
                for (int i = 0; i < newList.Count; i++)
                    newList[i].transform.SetParent(transform);
            }

        }
        public float PerformAccurateSearch(Vector3 position)
        {
            int dummy = 0;
            return PerformAccurateSearch(position, pathSearchAccuracyOverride, pathSearchIterationOverride, out dummy);
        }

        private float defaultAccuracy = 0.001f;
        private int defaultMaxIterations = 32;
        public float PerformAccurateSearch(Vector3 position, float accuracy, int maxIterations, out int iterationsUsed)
        {
            if (runTimeSpline == null)
            {
                iterationsUsed = 0;
                return -1.0f;
            }
            int closestRawPoint = Mathf.Clamp(FindClosestRawPointInRange(position, 0, pathData.Count), 0, pathData.Count - 1);
            int before = closestRawPoint > 0 ? closestRawPoint - 1 : closestRawPoint;
            int after = closestRawPoint < pathData.Count - 1 ? closestRawPoint + 1 : closestRawPoint;
            float t = pathData[before].splineTime;
            float t2 = pathData[after].splineTime;
            Vector3 temp;
            float ok = runTimeSpline.PerformAccurateSubSearch2(position, t, t2, out temp, accuracy != 0.0f ? accuracy : defaultAccuracy, maxIterations != 0 ? maxIterations : defaultMaxIterations, out iterationsUsed);
            if (float.IsNaN(ok))
                Debug.LogError("NAN");
            return ok;
        }

        public string GetUIInfo()
        {
            if (pathData == null)
                return string.Empty;
            return string.Format("PathInfo: x{0} Nodes", pathData.Count);
        }

        // Very efficient method for non player randoms wandering, but could still be used for other things needing a fast follower
        // Could test using this loosely for following player as well
        public class Follower
        {
            public int currentNode = -1;
            public float pathX;
        }
        private int lookAheadSearch = 8;
        private float aimAheadDistance = 1.0f;

        [Header("This controls how we visualise the path in editor")]
        public eEditorVisualStyle visualStyle = eEditorVisualStyle.Default;

        [Range(0, 4)]
        public float editorSizeOfNodeSpheres = 1.0f;

        public bool DoRestrictToPath(Transform target, bool setRotation, bool doNotSetYAxis, float allowedMaxDistanceFromPathXZ, Transform optionalPathOffset, out Vector3 pathDirection, out bool wasClippedToEnd, float minTime = 0.0f, float maxTime = 1.0f, float elapsed = 0.0f, float lerpPositionRate = 0.0f)
        {
            wasClippedToEnd = false;
            Vector3 pos;
            float time;
            if (FindClosestPositionAndDirectionOnPath(target.transform.position, 0, out time, out pos, out pathDirection, out var iterationsUsed))
            {
                if ((minTime == -1.0f && time < 0.01f) || (maxTime == -1.0f && time > 0.99f))
                    pos = Utils.AlignToFlatAxis(pos, pathDirection, target.transform.position);
                else if (minTime != -1.0f && time < minTime)
                {
                    time = minTime;
                    CalcPositionAndDirection(time, out pos, out pathDirection);
                    wasClippedToEnd = true;
                }
                else if (maxTime != -1.0f && time > maxTime)
                {
                    time = maxTime;
                    CalcPositionAndDirection(time, out pos, out pathDirection);
                    wasClippedToEnd = true;
                }

                Vector3 stored = pos;
                Quaternion rotation = MathUtils.CalcFacingRotation(pathDirection);
                if (optionalPathOffset)
                    rotation *= optionalPathOffset.localRotation;
                if (allowedMaxDistanceFromPathXZ > 0.0f)
                {
                    Vector3 relativePos = target.transform.position - stored;
                    Vector2 relativePosXZ = new Vector2(relativePos.x, relativePos.z);
                    if (relativePosXZ.sqrMagnitude < allowedMaxDistanceFromPathXZ * allowedMaxDistanceFromPathXZ)
                        return true;
                    stored = (relativePos).normalized * allowedMaxDistanceFromPathXZ + stored;
                    DebugManager.DrawArrow(target.transform.position, stored, Color.red, 0.0f, true, false);
                }
                if (doNotSetYAxis)
                    stored.y = target.transform.position.y;
                if (lerpPositionRate == 0)
                    target.transform.position = stored;
                else
                    target.transform.position = Vector3.MoveTowards(target.transform.position, stored, elapsed * lerpPositionRate);
                if (setRotation)
                    target.transform.rotation = rotation;
                return true;
            }
            return false;
        }

        public void CaclulatePathPoints()
        {
            pathData.Clear();

            int desiredPoints = (int)(runTimeSpline.CalcLength(0, 1, 0.05f) * pointsPerMetre);

            for (int i = 0; i <= desiredPoints; i++)
            {
                float step = (float)i / desiredPoints;
                Vector3 pathPoint = runTimeSpline.CalcPosition(step);

                if (detectFloor && Utils.DetectFloor(pathPoint, out float floodedY, detectFloorData))
                    pathPoint.y = floodedY;

                Vector3 dir = runTimeSpline.CalcDirectionNonNormalised(step);
                dir.y = 0;
                float yaw = Vector3.SignedAngle(Vector3.forward, dir, Vector3.up);

                PathPoint pp = new PathPoint();
                pp.splineTime = step;
                pp.centre = pathPoint;
                pp.yaw = yaw;

                pathData.Add(pp);
            }
        }

        public Bounds? GetPathSplineBounds()
        {
            return runTimeSpline == null ? null : (Bounds?)runTimeSpline.masterBounds;
        }

        public Vector3 GetClosestNodesDirectionToPoint(Vector3 position)
        {
            int closestIndex = FindNodeIndexFromPoint(position);
            int index = 0;
            float distance = float.MaxValue;
            if (closestIndex + 1 < TotalNodes)
            {
                distance = Vector3.Distance(position, GetNodeWrapped(closestIndex + 1).preferedPosition);
                index = closestIndex + 1;
            }
            if (closestIndex - 1 >= 0 && Vector3.Distance(position, GetNodeWrapped(closestIndex - 1).preferedPosition) < distance)
                index = closestIndex - 1;
            return Vector3.Normalize(GetNodeWrapped(index).preferedPosition - GetNodeWrapped(closestIndex).preferedPosition);
        }
        public void UpdateInGamePreview()
        {
            if (!previewLine)
                return;
            previewLine.positionCount = pathData.Count;
            for (int i = 0; i < pathData.Count; i++)
                previewLine.SetPosition(i, pathData[i].centre);
        }
        public SplineBase RuntimeSpline
        {
            get
            {
                if (runTimeSpline == null)
                    InitialiseRuntimeData(true);
                return runTimeSpline;
            }
        }

        public float PlayerShortestDistanceToPath()
        {
            Vector3 playerPos = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            EntityComponentPathFollower followerComponent = AppManagerSomerville.Helper_PlayerPathFollower;
            if (followerComponent)
            {
                float pathTime = followerComponent.GetClosestPathTime(this);
                if (SplinePosition(pathTime, out Vector3 res))
                    return Vector3.Distance(playerPos, res);
            }
            return 0;
        }

        
        public PathNode FindClosestNode(Vector3 position, ref int index)
        {
            float closest = float.MaxValue;
            PathNode node = null;
            for (int i = 0; i < cachedNodes.Count; i++)
            {
                float dist = Vector3.Distance(position, cachedNodes[i].preferedPosition);
                if (dist < closest)
                {
                    node = cachedNodes[i];
                    closest = dist;
                    index = i;
                }
            }
            return node;
        }
        public void GetPathNodeLeftRightPositions(int nodeIndex, out Vector3 leftNodePos, out Vector3 rightNodePos)
        {
            SplineBase spline = RuntimeSpline;
            spline.GetNodeIndicesForSection(nodeIndex, out int sL, out int sSC, out int sSR, out int sR);

            Vector3 a = spline.GetNode(sL).centre;        // left node
            Vector3 b = spline.GetNode(sSC).centre;       // straight node centre
            Vector3 c = spline.GetNode(sR).centre;        // straight node right

            a.y = 0; b.y = 0; c.y = 0;

            Vector3 toLeftNormalized = Vector3.Normalize(a - b);
            Vector3 toRightNormalized = Vector3.Normalize(c - b);
            Vector3 average = Vector3.Normalize(toLeftNormalized + toRightNormalized);

            if (sL == sSC && sSR == sR)
                average = Vector3.Cross(toRightNormalized, Vector3.up).normalized;

            if (average == Vector3.zero)
                average = new Vector3(-toLeftNormalized.z, toLeftNormalized.y, toLeftNormalized.x);

            if (Vector3.Dot(Vector3.Cross(average, toRightNormalized), Vector3.up) < 0)
                average = -average;

            leftNodePos = spline.GetNode(sSC).centre + average * bendTowardPathDistance;
            rightNodePos = spline.GetNode(sSC).centre - average * bendTowardPathDistance;
        }
        public Vector3 EndPoint()
        {
            return cachedNodes[cachedNodes.Count - 1].preferedPosition;
        }

        public enum eAxisMask
        {
            x = 1,
            y = 2,
            z = 4
        }

        public int TotalNodes
        {
            get { return cachedNodes.Count; }
        }

        public PathNode GetNodeWrapped(int index)
        {
            if (cachedNodes == null || cachedNodes.Count == 0)
                return null;
            return cachedNodes[(index + cachedNodes.Count) % cachedNodes.Count];
        }

        public int RawPathPointTotal()
        {
            if (pathData == null)
                return 0;
            return pathData.Count;
        }

        private int GetRawPathWrappedIndex(int index)
        {
            return (index + pathData.Count) % pathData.Count;
        }

        // used specifically when making custom path for following a driven path which loops
        public float LookUpCurrentYawOfNode(int index, bool startOfNode)
        {
            index = GetRawPathWrappedIndex(index);
            bool found = false;
            float focus = 0.0f;
            for (int i = 0; i < pathData.Count; i++)
            {
                if (pathData[i].myNodeIndex_deprecated == index)
                {
                    found = true;
                    focus = pathData[i].yaw;
                    if (startOfNode)
                        return focus;
                }
                else if (found)
                    return focus;
            }
            return 0;
        }

        public float GetNodeToNextNodeYaw(int nodeIndex)
        {
            Vector3 to = GetNodeWrapped(nodeIndex + 1).transform.position - GetNodeWrapped(nodeIndex).transform.position;
            to.y = 0; return Vector3.SignedAngle(Vector3.forward, to, Vector3.up);
        }
        public float CalcDistanceAndPositionSnapToIntersect(Vector3 position, out Vector3 snapToPosition)
        {
            if (runTimeSpline == null)
            {
                snapToPosition = Vector3.zero;
                return 0;
            }

            float dist = 0;
            Vector3 tempPos = runTimeSpline.CalcPosition(bendTowardPathDistance / runTimeSpline.CalcLength(0, 1, 0.05f));
            tempPos.y = 0;
            dist = Vector3.Distance(position, tempPos);
            snapToPosition = tempPos;
            tempPos = runTimeSpline.CalcPosition(1 - bendTowardPathDistance / runTimeSpline.CalcLength(0, 1, 0.05f));
            tempPos.y = 0;
            if (dist > Vector3.Distance(position, tempPos))
            {
                dist = Vector3.Distance(position, tempPos);
                snapToPosition = tempPos;
            }
            return dist;
        }

        private int FindClosestRawPointInRange(Vector3 position, int startIndex, int searchTotal, float heightDifferenceScale = 1.0f)
        {
            int total = Mathf.Min(searchTotal, pathData.Count);
            float closest = 0;
            int chosenIndex = -1;
            for (int i = 0; i < total; i++)
            {
                int index = (i + startIndex) % pathData.Count;
                Vector3 pos1 = RawPathPoints(index) - position;
                pos1.y *= heightDifferenceScale;
                float dist = pos1.sqrMagnitude;
                if (dist < closest || i == 0)
                {
                    chosenIndex = index;
                    closest = dist;
                }
            }
            return chosenIndex;
        }
        private bool FindRawPointDistanceAway(int startRawIndex, float distance, bool ahead, out Vector3 target, out int rawIndexUsed)
        {
            int chosenIndex = startRawIndex;
            bool didFindPointAtDistance = false;
            int rawPointTotal = RawPathPointTotal();
            float sqrMaxDist = distance * distance;            
            for (int x = 1; x < RawPathPointTotal(); x++)
            {
                int index = ahead ? startRawIndex + x : startRawIndex - x;
                if (index < 0 || index >= rawPointTotal)
                    break;
                chosenIndex = index;
                float distSqr = (RawPathPoints(index) - RawPathPoints(startRawIndex)).sqrMagnitude;
                if (distSqr >= sqrMaxDist)
                {
                    didFindPointAtDistance = true;
                    break;
                }
            }
            rawIndexUsed = chosenIndex;
            target = RawPathPoints(chosenIndex);            
            return didFindPointAtDistance;
        }

        public bool FindNearNextPositionForGettingToTargetPosition(Vector3 myPosition,
            float lookAheadDistance,
            out Vector3 target, out int rawIndexUsed,
            float heightDifferenceScale = 1.0f,
            int startIndex = 0,
            int pathCount = 0)
        {
            int chosenIndex = FindClosestRawPointInRange(myPosition, startIndex, pathCount == 0 ? pathData.Count : pathCount, heightDifferenceScale);
            bool ahead = true;
            return FindRawPointDistanceAway(chosenIndex, lookAheadDistance, ahead, out target, out rawIndexUsed);
        }
        public bool FindNearNextPositionForGettingToTargetPosition(Vector3 myPosition,
            float lookAheadDistance,
            Vector3 targetPosition,
            out Vector3 target,
            out int rawIndexUsed,
            float heightDifferenceScale = 1.0f,
            int startIndex = 0,
            int pathCount = 0)
        {
            int chosenIndex = FindClosestRawPointInRange(myPosition, startIndex, pathCount == 0 ? pathData.Count : pathCount, heightDifferenceScale);
            int targetIndex = FindClosestRawPointInRange(targetPosition, startIndex, pathCount == 0 ? pathData.Count : pathCount, heightDifferenceScale);
            bool ahead = targetIndex > chosenIndex ? true : false;
            return FindRawPointDistanceAway(chosenIndex, lookAheadDistance, ahead, out target, out rawIndexUsed);
        }


        [Header("Debug path line resolution, higher is lower")]
        public int m_DebugPathResolution = 5;

        public Vector3 FindClosestPosition(Vector3 myPosition, float heightDifferenceScale = 1.0f, int startIndex = 0, int pathCount = 0)
        {
            int chosenIndex = FindClosestRawPointInRange(myPosition, startIndex, pathCount == 0 ? pathData.Count : pathCount, heightDifferenceScale);
            return RawPathPoints(chosenIndex);
        }

        public float FindClosestSplineTime(Vector3 position, float heightDiffScale = 1.0f)
        {
            PathManager.TotalSearchesThisFrame++;
            int chosenIndex = FindClosestRawPointInRange(position, 0, pathData.Count, heightDiffScale);
            return pathData[chosenIndex].splineTime;
        }

        public Vector3 OpenProjectOnPath(Vector3 point)
        {
            int chosenIndex = FindClosestRawPointInRange(point, 0, pathData.Count);
            if (chosenIndex == 0 || chosenIndex == pathData.Count - 1)
                return point;
            return RawPathPoints(chosenIndex);
        }

        public void CalcPositionAndDirection(float time, out Vector3 position, out Vector3 direction)
        {
            if (time > 1)
                time = 1;
            if (runTimeSpline != null)
            {
                position = runTimeSpline.CalcPosition(time);
                direction = runTimeSpline.CalcDirectionNonNormalised(time);
            }
            else
            {
                position = transform.position;
                direction = Vector3.forward;
            }
        }

        public bool SplinePosition(float time, out Vector3 position)
        {
            if (time < 0 || time > 1)
            {
                position = Vector3.zero;
                return false;
            }
            position = runTimeSpline.CalcPosition(time);
            return true;
        }
        public bool FindClosestPositionAndDirectionOnPath(Vector3 myPosition, int ignoreAxisMask, float minTime, float maxTime, out float time, out Vector3 position, out Vector3 direction, out int iterationsUsed)
        {
            if (runTimeSpline != null)
            {
                time = PerformAccurateSearch(myPosition, pathSearchAccuracyOverride, pathSearchIterationOverride, out iterationsUsed);
                if (time != -1.0f)
                {
                    time = Mathf.Clamp01(Mathf.Clamp(time, minTime, maxTime));
                    direction = runTimeSpline.CalcDirectionNonNormalised(time).normalized;
                    position = CalcFlooredSplinePosition(time);
                    if (debugDrawShowDetails)
                        DebugManager.DrawStar(Vector3.up, position, 0.5f, 0.25f, 10, Color.yellow, 0.0f);
                    return true;
                }
            }
            iterationsUsed = 0;
            time = -1.0f;
            position = Vector3.zero;
            direction = Vector3.forward;
            return false;
        }
        public bool FindClosestPositionAndDirectionOnPath(Vector3 myPosition, int ignoreAxisMask, out float time, out Vector3 position, out Vector3 direction, out int iterationsUsed)
        {
            return FindClosestPositionAndDirectionOnPath(myPosition, ignoreAxisMask, 0, 1, out time, out position, out direction, out iterationsUsed);
        }
        public Vector3 FindClosestDirectionOnPath(Vector3 position)
        {
            float time = PerformAccurateSearch(position);
            if (time != -1.0f)
                return runTimeSpline.CalcDirectionNonNormalised(time);
            return Vector3.zero;
        }

        public Vector3 FindBestAimTarget(Vector3 myPosition, ref Follower follower, bool inverse = false)
        {
            if (follower.currentNode == -1)
            {
                follower.currentNode = FindClosestRawPointInRange(myPosition, 0, pathData.Count);
                follower.pathX = 0;
            }
            else
            {
                int mpl = inverse ? -1 : 1;
                float dist = aimAheadDistance * aimAheadDistance;
                for (int i = 0; i < lookAheadSearch; i++)
                {
                    int cn = (follower.currentNode + i * mpl) % pathData.Count;
                    if (cn < 0)
                        cn += pathData.Count;
                    bool end = i == lookAheadSearch - 1;
                    Vector3 target = RawPathPoints(cn);
                    if (follower.pathX != 0)
                    {
                        target += Quaternion.AngleAxis(rawPathYaw(cn), Vector3.up)
                            * new Vector3(rawPathWidth(cn) * follower.pathX, 0, 0);
                    }
                    Vector3 tmp = target - myPosition;
                    tmp.y = 0;
                    if (end || tmp.sqrMagnitude >= dist)
                    {
                        follower.currentNode = cn;
                        return target;
                    }
                }
            }
            return RawPathPoints(follower.currentNode);    // shouldnt get here unless error, as aim should always be valid
        }
        public enum eBlockerPathDirection
        {
            Left = 0,
            Right,
            Both,
        }
        public enum eBlockerPathType
        {
            Redirect = 0,
            Stop,
        }
#if UNITY_EDITOR
        [Header("Only editor tools")]            
        public bool m_FreeMove = false;
#endif
        [HideInInspector] public bool m_TempPath = false;
        [HideInInspector] public PathBase m_TempPathTarget;
        [HideInInspector] public Vector3 m_TempPathDir = Vector3.zero;
        [HideInInspector] public Vector3 m_TargetPathDir = Vector3.zero;
        [HideInInspector, SerializeField] private bool debugPreview;
        [HideInInspector, SerializeField] private Material previewMat;
        [HideInInspector, SerializeField] private LineRenderer previewLine;

        public enum eEditorVisualStyle
        {
            Simple = 0,
            Default,
            Show3dPathingMode
        };

        public Vector3 CalcFlooredSplinePosition(float t, bool highDetail = true)
        {
            if (runTimeSpline != null)
            {
                Vector3 pathPoint = runTimeSpline.CalcPosition(t);
                if (highDetail)
                {
                    Vector3 sampled = FindClosestPosition(pathPoint, 0.1f, 0, 0);
                    pathPoint.y = sampled.y;
                }
                return pathPoint;
            }
            return Vector3.zero;
        }

        [SerializeField] private Vector3[] splineEndControlOffsets;
        private SplineBase runTimeSpline = null;

        public bool HasSplineEndControlPositions
        {
            get { return cachedNodes.Count >= 2 && splineEndControlOffsets != null && splineEndControlOffsets.Length == 2; }
        }

        public Vector3 SplineEndControlPosition(int endIndex)
        {
            if (HasSplineEndControlPositions)
            {
                if (endIndex == 0)
                    return transform.TransformPoint(splineEndControlOffsets[0] + transform.InverseTransformPoint(cachedNodes[0].preferedPosition));
                int last = cachedNodes.Count - 1;
                return transform.TransformPoint(splineEndControlOffsets[1] + transform.InverseTransformPoint(cachedNodes[last].preferedPosition));
            }
            return Vector3.zero;
        }

        public Vector3 SplineEndControlDirection(int endIndex)
        {
            if (HasSplineEndControlPositions)
            {
                if (endIndex == 0)
                    return Vector3.Normalize(cachedNodes[0].preferedPosition - SplineEndControlPosition(0));
                int last = cachedNodes.Count - 1;
                return Vector3.Normalize(SplineEndControlPosition(1) - cachedNodes[last].preferedPosition);
            }
            return Vector3.zero;
        }

        public void SetSplineEndControlPosition(int endIndex, Vector3 position)
        {
            if (splineEndControlOffsets.Length > endIndex)
            {
                if (endIndex == 0)
                    splineEndControlOffsets[0] = transform.InverseTransformPoint(position) - transform.InverseTransformPoint(cachedNodes[0].preferedPosition);
                else
                {
                    int last = cachedNodes.Count - 1;
                    splineEndControlOffsets[1] = transform.InverseTransformPoint(position) - transform.InverseTransformPoint(cachedNodes[last].preferedPosition);
                }
            }
        }
        #region internal initialisation code
        private SplineBase CreateSpline()
        {
            if (cachedNodes.Count < 2)
                return null;
            if (splineEndControlOffsets == null || splineEndControlOffsets.Length != 2)
                AutoCreateSplineEndControlOffsets();


            List<(Vector3, bool)> nodeData = new List<(Vector3, bool)>();
            nodeData.Add((SplineEndControlPosition(0), false));
            for (int i = 0; i < cachedNodes.Count; i++)
            {
                PathNode node = cachedNodes[i];
                nodeData.Add((node.preferedPosition, node.straightSection));
            }
            nodeData.Add((SplineEndControlPosition(1), false));

            SplineBase newSpline = new SplineBase();
            newSpline.Initialise(nodeData, bendTowardPathDistance, extraBoundsY, isLooped, pathSubSplineIterationsOverride, detectFloor ? detectFloorData : null);
            return newSpline;
        }
        [Header("Looping is not actually supported")]
        public bool isLooped = false;

        private void AutoCreateSplineEndControlOffsets()
        {
            splineEndControlOffsets = new Vector3[2];
            int last = cachedNodes.Count - 1;
            SetSplineEndControlOffset(0, (cachedNodes[0].preferedPosition - cachedNodes[1].preferedPosition).normalized * 2.0f);
            SetSplineEndControlOffset(1, (cachedNodes[last].preferedPosition - cachedNodes[last - 1].preferedPosition).normalized * 2.0f);
        }
        public void SetSplineEndControlOffset(int index, Vector3 offset)
        {
            if (index < splineEndControlOffsets.Length)
                splineEndControlOffsets[index] = offset;
        }
        [Header("Advanced Override Settings")]
        public float pathSearchAccuracyOverride;
        public int pathSearchIterationOverride;
        public int pathSubSplineIterationsOverride;

        [Header("Debug Rendering")]
        public bool debugDrawInitialSpline = false;
        public bool debugDrawBoundingBoxes = false;
        public bool debugDrawShowDetails = false;

        #endregion internal initialisation

        [Header("Debug options")]
        public Color debugColour = Color.cyan;
        public Color debugColourB = Color.blue;

        private PathRuntimeData pathRuntimeData = new PathRuntimeData();

        public enum ePathType
        {
            Standard = 0,
            Blocker,
            CameraZone,
            Funnel,
            Rail
        }

        public float pointsPerMetre
        {
            get { return 4; }
        }
        public float SplineTotalLength { get; private set; }
    }
}
