/*
 * Keeps the registry of active paths and decides which path a character should follow. OnAdd and
 * OnRemove sort paths into player and camera-zone lists, and LateUpdate clears the per-frame
 * counters that CanInitialiseRuntimeData uses to limit path generation mid-game. IsInsidePath
 * drives selection: it gathers nearby paths, turns each into a PathInfo, then picks one by input
 * angle in CalculateClosestAnglePath or by spline time in SelectPath. Without snapping,
 * SetTemporaryPath bends one shared four-node path from the character onto the choice. The static
 * lists and that path are shared, so each search overwrites the last.
 */
using System.Collections.Generic;
using brivatia.HinterlandMsg;
using UnityEngine;

namespace brivatia
{
    public class PathManager : RegisteredObjectManagerSingleton<PathBase>
    {
        /// <summary>
        /// Only read and cleared in this class; LateUpdate zeroes it and GetDebugCamInfo shows it.
        /// </summary>
        public static int TotalSearchesThisFrame { get; set; } = 0;
        /// <summary>
        /// With a limit of one, the first counted mid-game request in a frame is allowed and every
        /// later one is refused until LateUpdate clears the counter.
        /// </summary>
        private const int MaxPathGenerationPerFrame = 1;
        private int TotalPathGenerationThisFrameMidGame = 0;

        //Control switching to optimised paths in one place...
        public const bool UseOptimisedPaths = true;
        
        //static!
        public static PathManager pathManagerInstance = null;

        public override void OnStart()
        {
            base.OnStart();
            pathManagerInstance = instance as PathManager;
        }

        /// <summary>
        /// Runs after every Update, so the counters cover one whole frame of requests.
        /// </summary>
        private void LateUpdate()
        {
            if (TotalSearchesThisFrame > 0)
            {
                TotalSearchesThisFrame = 0;
            }

            if (TotalPathGenerationThisFrameMidGame > 0)
            {
                TotalPathGenerationThisFrameMidGame = 0;
            }
        }

        /// <summary>
        /// Returns whether a path may build its runtime data now. A forced request, or a frozen
        /// game (no app manager, or a fully faded-out screen), is always allowed; otherwise the
        /// per-frame budget decides. Only a mid-game call with setAsBusy spends budget.
        /// </summary>
        public static bool CanInitialiseRuntimeData(PathBase path, bool setAsBusy, bool force)
        {
            // Without a manager instance only a forced request goes on.
            if(!pathManagerInstance && !force)
            {
                return false;
            }

            //Allowed to init if game is paused...
            bool gameFrozen = AppManagerSomerville.singleton == null || AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut();

            // When force is true the chain stops before reading pathManagerInstance, so a forced
            // call works even while no manager instance exists.
            bool allowed = force || gameFrozen || pathManagerInstance.TotalPathGenerationThisFrameMidGame < MaxPathGenerationPerFrame;

            // Generations while the game is frozen are not counted against the budget.
            if (allowed & setAsBusy && !gameFrozen && pathManagerInstance)
            {
                pathManagerInstance.TotalPathGenerationThisFrameMidGame++;
            }
                                
            return allowed;
        }

        /// <summary>
        /// Same search with camera-zone paths included.
        /// </summary>
        public static bool IsInsidePathBounds(UnityEngine.Vector3 position, out PathBase path, AssetTagID entityID = null)
        {
            return IsInsidePathBounds(position, false, out path, entityID);
        }

        /// <summary>
        /// Returns the first valid active path whose bounds contain the position. With an entityID
        /// the path must list that entity among its users; without one, only paths with no users
        /// qualify. The order of ActiveItems decides the winner when bounds overlap.
        /// </summary>
        public static bool IsInsidePathBounds(UnityEngine.Vector3 position, bool excludeCameraZonePaths, out PathBase path, AssetTagID entityID = null)
        {
            if (instance != null)
            {
                foreach (PathBase item in instance.ActiveItems)
                {
                    if (item.PathIsValid)
                    {
                        if (excludeCameraZonePaths && item.m_PathType == PathBase.ePathType.CameraZone)
                        {
                            continue;
                        }

                        if (entityID && !item.users.Contains(entityID))
                        {
                            continue;
                        }

                        if(entityID == null && item.users.Count > 0)
                        {
                            continue;
                        }

                        if (item.IsWithinBounds(position))
                        {
                            path = item;
                            return true;
                        }
                    }
                }
            }

            path = null;
            return false;
        }

        protected List<PathBase> playerPaths = new List<PathBase>();
        protected List<PathBase> cameraPaths = new List<PathBase>();
        /// <summary>
        /// Candidates from the latest IsInsidePath call, one per path; SelectPath and
        /// CalculateClosestAnglePath read it, so they are only meaningful right after
        /// PopulatePathInfo.
        /// </summary>
        private static List<PathInfo> m_PotentialPathInfo = new List<PathInfo>();
        /// <summary>
        /// Position of the character that ran the latest search, read by SelectPath.
        /// </summary>
        private static UnityEngine.Vector3 m_SelectPathPosition = UnityEngine.Vector3.zero;
        /// <summary>
        /// Public and reused: after IsInsidePath it holds that search's nearby paths, and the next
        /// search clears it.
        /// </summary>
        public static List<PathBase> m_PathsWithinPlayerBounds = new List<PathBase>();

        /// <summary>
        /// Picks the path a character at the given position should follow. A non-temporary previous
        /// path is kept while the character stays within bendTowardPathDistance of it, unless the
        /// character has walked off one of its ends. Otherwise nearby paths are gathered and one is
        /// chosen from the input direction, or by SelectPath when snapping. Returns false to ask
        /// for another search.
        /// </summary>
        public static bool IsInsidePath(UnityEngine.Vector3 position, out PathBase path, UnityEngine.Vector3 ownerDir, bool isMainPlayer, AssetTagID id, PathBase prevPath, bool snapToOnLoad, bool setPathImmediate)
        {
            path = null;
            bool success = false;

            if (instance != null)
            {
                if (prevPath != null && prevPath.m_TempPath == false)
                {
                    if (UnityEngine.Vector3.Distance(prevPath.FindClosestPosition(position), position) < prevPath.bendTowardPathDistance)
                    {
                        // Picks the end node nearer on the horizontal plane, then its inward
                        // neighbour, so the next test can tell whether the character is beyond
                        // that end.
                        int end = MathUtils.Vec3DistanceIgnoreY(prevPath.GetNodeWrapped(0).preferedPosition, position) < MathUtils.Vec3DistanceIgnoreY(prevPath.GetNodeWrapped(prevPath.TotalNodes - 1).preferedPosition, position) ? 0 : prevPath.TotalNodes - 1;
                        int next = end == 0 ? 1 : end - 1;

                        // A negative dot means the character lies on the far side of the end node
                        // from the rest of the path. Example: end node at the origin, neighbour at
                        // (0,0,5), character at (0,0,-1): the dot is -1, so the path is dropped.
                        if(MathUtils.Vec3DistanceIgnoreY(prevPath.GetNodeWrapped(end).preferedPosition, position) < prevPath.bendTowardPathDistance
                            && MathUtils.Vec3DotIgnoreY(
                            (position - prevPath.GetNodeWrapped(end).preferedPosition).normalized,
                            (prevPath.GetNodeWrapped(next).preferedPosition - prevPath.GetNodeWrapped(end).preferedPosition).normalized
                            ) < 0.0f)
                        {
                            //We have come back around, allow path to be de-spawned on target...
                            path = null; //So that the ai don't start running away in the wrong way, make sure we are on the plane first...
                            return false; //requires re-check for another end...
                        }

                        // path is still null here; true with no path signals that the previous
                        // path is still within reach.
                        return true;
                    }
                }

                //Cache bounds search
                m_PathsWithinPlayerBounds.Clear();

                // Only paths whose bounds contain the position and whose closest point lies within
                // reach are kept.
                PathsWithinDistance(ref m_PathsWithinPlayerBounds, position, isMainPlayer, id, snapToOnLoad, true);

                if (m_PathsWithinPlayerBounds.Count > 0)
                {
                    // PopulatePathInfo must run first, because SelectPath and
                    // CalculateClosestAnglePath read the list it fills. SelectPath also reads the
                    // position stored next.
                    PopulatePathInfo(position, isMainPlayer, id, prevPath);
                    m_SelectPathPosition = position;

                    if (m_PotentialPathInfo.Count > 0)
                    {
                        UnityEngine.Vector3 playerInputDir = UnityEngine.Vector3.zero;

                        // Only the main player has an input direction; for others it stays zero,
                        // which sends selection down the no-input branches.
                        if(isMainPlayer && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
                        {
                            PlayerCharacterInputState input = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetHistoricInput(0);
                            playerInputDir = new UnityEngine.Vector3(input.cameraFloorAligned3dMovementX, 0, input.cameraFloorAligned3dMovementZ);
                            playerInputDir = playerInputDir.normalized;
                        }

                        // While a temporary path is being followed, input pointing back against
                        // either its start direction or the target path's direction abandons it.
                        if (prevPath != null && prevPath.m_TempPath == true)
                        {
                            if (
                                MathUtils.Vec3DotIgnoreY(prevPath.m_TargetPathDir, playerInputDir) < 0.0f ||
                                MathUtils.Vec3DotIgnoreY(prevPath.m_TempPathDir, playerInputDir) < 0.0f)
                            {
                                //We have come back around, allow path to be de-spawned on target...
                                path = null;
                                return false;
                            }
                        }

                        bool forkedPath = false; //not used..
                        System.Nullable<PathInfo> p = CalculateClosestAnglePath(position, prevPath, playerInputDir, out forkedPath);

                        if(p.HasValue)
                        {
                            // Snapping or an immediate request takes the target path directly;
                            // otherwise the temporary path bridges the character onto it.
                            if(snapToOnLoad || setPathImmediate)
                            {
                                path = p.Value.Path;
                            }
                            else
                            {
                                SetTemporaryPath(p.Value.Path, position, playerInputDir);
                                // m_TempPath can be null here when SetTemporaryPath found no node
                                // ahead of the input direction.
                                path = m_TempPath;
                            }
                        }
                        else if (playerInputDir == UnityEngine.Vector3.zero)
                        {
                            // With no input, a snapping search picks by spline time and any other
                            // keeps the previous path.
                            if(snapToOnLoad || setPathImmediate)
                            {
                                path = SelectPath();
                            }
                            else
                            {
                                //try and keep the character on the same path...
                                path = prevPath;
                            }
                        }
                        else if (snapToOnLoad || setPathImmediate)
                        {
                            path = SelectPath();
                        }
                        else
                        {
                            // When no candidate matches the input and the search is not snapping,
                            // this returns false with no path.
                            return false;
                        }
                    }

                    // Reached whenever at least one path was in range, even if path ended up null.
                    success = true;
                }
            }

            return success;
        }

        /// <summary>
        /// Chooses among the candidates. The last path whose closest spline time to the searching
        /// character lies strictly between 0.01 and 0.99 wins, otherwise the first one.
        /// </summary>
        private static PathBase SelectPath()
        {
            if (m_PotentialPathInfo.Count == 0)
            {
                return null;
            }

            if (m_PotentialPathInfo.Count == 1)
            {
                return m_PotentialPathInfo[0].Path;
            }

            if (m_PotentialPathInfo.Count > 1)
            {
                PathBase path = m_PotentialPathInfo[0].Path;
                // The position of the character that started the search is used.
                UnityEngine.Vector3 pos = m_SelectPathPosition;

                // The loop does not stop at the first match, so the last path with an interior
                // time wins. Times 0.5, 0.0 and 0.3 select the third path; if every time is 0.0 or
                // 1.0, the first is kept.
                for (int i = 0; i < m_PotentialPathInfo.Count; ++i)
                {
                    float t = m_PotentialPathInfo[i].Path.FindClosestSplineTime(pos);

                    if (t > 0.01f && t < 0.99f)
                    {
                        //less resolute...
                        path = m_PotentialPathInfo[i].Path;
                    }
                }

                return path;
            }

            return null;
        }

        /// <summary>
        /// Builds the candidate record for one path. The time step is bendTowardPathDistance
        /// divided by the spline length, so a reach of 2 on a length of 20 turns closest time 0.5
        /// into samples at 0.4 and 0.6. The lower-time point fills the plus direction; if it
        /// exists, the higher-time point fills the minus direction and marks the info as forked.
        /// </summary>
        private static System.Nullable<PathInfo> InitPathInfo(PathBase item, UnityEngine.Vector3 position, bool isMainPlayer, AssetTagID id, PathBase prevPath)
        {
            UnityEngine.Vector3 snapToPos = item.FindClosestPosition(position);
            float t = item.FindClosestSplineTime(snapToPos);
            UnityEngine.Vector3 towardPathVec = (snapToPos - position).normalized;

            UnityEngine.Vector3 pathTargetPos = UnityEngine.Vector3.zero;
            UnityEngine.Vector3 minusPathTargetPos = UnityEngine.Vector3.zero;

            bool checkMinus = false;

            // When the lower-time point cannot be produced, the higher-time point becomes the only
            // target and no second direction is stored.
            if(item.SplinePosition(t - item.bendTowardPathDistance / item.SplineDistance(0.0f, 1.0f, 0.05f), out pathTargetPos))
            {
                checkMinus = item.SplinePosition(t + item.bendTowardPathDistance / item.SplineDistance(0.0f, 1.0f, 0.05f), out minusPathTargetPos);
            }
            else
            {
                item.SplinePosition(t + item.bendTowardPathDistance / item.SplineDistance(0.0f, 1.0f, 0.05f), out pathTargetPos);
            }
            // ActivePath marks the path the character was already on.
            PathInfo info = new PathInfo(item, (pathTargetPos - position).normalized, pathTargetPos, towardPathVec, item == prevPath, checkMinus);

            if (checkMinus)
            {
                info.PlayerToPathMinusSnapDir = (minusPathTargetPos - position).normalized;
                info.MinusPathSnapToIntersect = minusPathTargetPos;
            }

            // Contains uses PathInfo.Equals, which compares only Path, so a path seen twice yields
            // one entry.
            if (!m_PotentialPathInfo.Contains(info))
            {
                m_PotentialPathInfo.Add(info);
            }

            return info;
        }

        /// <summary>
        /// Chooses the candidate whose snap direction is nearest in horizontal angle to the input,
        /// trying both directions of forked candidates. A candidate is accepted only if the input
        /// does not lead away from the path. Rejected candidates leave the best angle unchanged, so
        /// a later one can still win. Returns null with no input or no accepted candidate.
        /// </summary>
        private static System.Nullable<PathInfo> CalculateClosestAnglePath(UnityEngine.Vector3 playerPos, PathBase prevPath, UnityEngine.Vector3 playerInputDir, out bool forkedPath)
        {
            if (playerInputDir == UnityEngine.Vector3.zero)
            {
                forkedPath = false;
                return null;
            }

            playerInputDir = playerInputDir.normalized;

            if(HelperEditorSettings.DebugShowPath)
            {
                DebugManager.DrawArrow(playerPos, playerPos + playerInputDir, Color.green, 0.0f, true, false);
            }

            // -1 marks that nothing has been accepted yet.
            float closestAngle = -1.0f;
            int closestItem = -1;
            UnityEngine.Vector3 targetPos = UnityEngine.Vector3.zero;
            forkedPath = false;

            for (int i = 0; i < m_PotentialPathInfo.Count; ++i)
            {
                UnityEngine.Vector3 dir = m_PotentialPathInfo[i].PlayerToPathPlusSnapDir;
                float angle = MathUtils.AngleIgnoreY(dir, playerInputDir);
                bool forked = false;

                // For a forked candidate, the minus direction replaces the plus one when it is
                // closer in angle to the input.
                if(m_PotentialPathInfo[i].ForkedPath && angle > MathUtils.AngleIgnoreY(m_PotentialPathInfo[i].PlayerToPathMinusSnapDir, playerInputDir))
                {
                    dir = m_PotentialPathInfo[i].PlayerToPathMinusSnapDir;
                    angle = MathUtils.AngleIgnoreY(dir, playerInputDir);
                    forked = true;
                }

                if (closestAngle == -1 || closestAngle > angle)
                {
                    // Turns the flattened toward-path direction 90 degrees about Y, (x,z) to
                    // (z,-x), then flips it onto the side of the chosen direction.
                    UnityEngine.Vector3 dirToDot = UnityEngine.Vector3.zero;
                    dirToDot.x = m_PotentialPathInfo[i].PlayerToPathDir.z;
                    dirToDot.y = m_PotentialPathInfo[i].PlayerToPathDir.y;
                    dirToDot.z = -m_PotentialPathInfo[i].PlayerToPathDir.x;
                    dirToDot = dirToDot.normalized;

                    dirToDot = MathUtils.Vec3DotIgnoreY(dir, dirToDot) > 0.0f ? dirToDot : -dirToDot;

                    // Accepts only when the input is no further in angle from the toward-path
                    // direction than that perpendicular, so input pointing away from the path is
                    // refused. Example: with input along +x and the toward-path direction along
                    // -x, the candidate is skipped.
                    if (MathUtils.AngleIgnoreY(dirToDot, m_PotentialPathInfo[i].PlayerToPathDir) >= MathUtils.AngleIgnoreY(playerInputDir, m_PotentialPathInfo[i].PlayerToPathDir))
                    {
                        // targetPos holds the chosen direction and is used only for the debug
                        // arrow.
                        targetPos = dir;
                        closestAngle = angle;
                        forkedPath = forked;
                        closestItem = i;
                    }
                }

                // Debug drawing only; it does not affect the result.
                if (HelperEditorSettings.DebugShowPath)
                {
                    DebugManager.DrawArrow(playerPos, playerPos + m_PotentialPathInfo[i].PlayerToPathPlusSnapDir, Color.gray, 0.0f, true, false);
                
                    if(m_PotentialPathInfo[i].ForkedPath)
                    {
                        DebugManager.DrawArrow(playerPos, playerPos + m_PotentialPathInfo[i].PlayerToPathMinusSnapDir, Color.gray, 0.0f, true, false);
                    }

                    if(m_PotentialPathInfo[i].ActivePath)
                    {
                        DebugManager.DrawArrow(playerPos, playerPos - m_PotentialPathInfo[i].PlayerToPathPlusSnapDir, Color.gray, 0.0f, true, false);
                    }
                }
            }

            if (HelperEditorSettings.DebugShowPath)
            {
                DebugManager.DrawArrow(playerPos, playerPos + targetPos, Color.magenta, 0.0f, true, false);
            }

            if (closestItem != -1)
            {
                return m_PotentialPathInfo[closestItem];
            }

            return null;
        }

        /// <summary>
        /// Appends valid rail paths whose bounds intersect the box. The list is not cleared, so the
        /// returned count includes entries the caller had already added; without a manager it
        /// returns 0 and adds nothing.
        /// </summary>
        public static int RailPathsWithinBounds(List<PathBase> paths, UnityEngine.Bounds bounds)
        {
            if (!instance)
            {
                return 0;
            }

            //Cache bounds search
            foreach (PathBase item in instance.ActiveItems)
            {
                if (item.PathIsValid && item.m_PathType == PathBase.ePathType.Rail && item.IntersectsBounds(bounds))
                {
                    paths.Add(item);
                }
            }

            return paths.Count;
        }

        /// <summary>
        /// Appends every valid, enabled, non-temporary path the caller may use whose bounds contain
        /// the position, skipping excludePath. Main players need playerCanUsePath; others need
        /// anyNPCCanUsePath or must be among the path's users. Returns the list's total count.
        /// </summary>
        static int PathsWithinBounds(ref List<PathBase> paths, 
            UnityEngine.Vector3 position, 
            bool isMainPlayer, 
            AssetTagID id,
            PathBase excludePath = null)
        {
            //Cache bounds search
            foreach (var item in instance.ActiveItems)
            {
                if (item == null || !item.isActiveAndEnabled || item.PathIsValid == false)
                {
                    continue;
                }

                if (isMainPlayer && item.playerCanUsePath == false)
                {
                    continue;
                }

                if (!isMainPlayer && (item.anyNPCCanUsePath == false && !item.users.Contains(id)))
                {
                    continue;
                }

                if (item.m_TempPath)
                {
                    continue;
                }

                if (item == excludePath)
                {
                    continue;
                }

                if (item.IsWithinBounds(position))
                {
                    paths.Add(item);
                }
            }

            return paths.Count;
        }

        /// <summary>
        /// Same filters as PathsWithinBounds, but river paths are also skipped and the character
        /// must be within reach of the path's closest point. For the main player only playerPaths
        /// is scanned.
        /// </summary>
        static int PathsWithinDistance(ref List<PathBase> paths, 
            UnityEngine.Vector3 position, 
            bool isMainPlayer,
            AssetTagID id,
            bool snapToOnLoad,
            bool checkBounds)
        {
            //Cache bounds search
            List<PathBase> pathListToCheck = instance.ActiveItems;

            // playerPaths is filled by OnAdd, so a path that became player-usable after
            // registration is not scanned here.
            if(isMainPlayer)
            {
                pathListToCheck = pathManagerInstance.playerPaths;
            }

            for (int i = 0; i < pathListToCheck.Count; i++)
            {
                PathBase item = pathListToCheck[i];

                if (item == null || !item.isActiveAndEnabled || item.PathIsValid == false)
                {
                    continue;
                }

                if (isMainPlayer && item.playerCanUsePath == false)
                {
                    continue;
                }

                if (!isMainPlayer && (item.anyNPCCanUsePath == false && !item.users.Contains(id)))
                {
                    continue;
                }

                if (item.m_TempPath)
                {
                    continue;
                }

                if (item.m_RiverPath)
                {
                    continue;
                }

                if(checkBounds && !item.IsWithinBounds(position))
                {
                    continue;
                }

                //If within min distance, no need for a grace range...
                UnityEngine.Vector3 distance = item.FindClosestPosition(position) - position;
                // Reach is split in two: the horizontal distance must be under
                // bendTowardPathDistance, and the vertical distance under the larger of
                // extraBoundsY and that value. With a reach of 1.5 and extraBoundsY of 3, a
                // character 1 across and 2.5 above the path qualifies.
                float dy = Mathf.Abs(distance.y);
                distance.y = 0.0f;

                float dist = distance.magnitude;
                float ydist = Mathf.Max(item.extraBoundsY, item.bendTowardPathDistance);

                float t = item.FindClosestSplineTime(position);

                //Don't check the beginning or end...
                if (t == 0.0f || t == 1.0f)
                {
                    continue;
                }

                if (dist < item.bendTowardPathDistance && dy < ydist)
                {
                    paths.Add(item);
                }
                else if(snapToOnLoad)
                {
                    //Check the bounds area also...
                    if(item.GetPathSplineBounds().Value.Contains(position))
                    {
                        // When snapping on load, a character outside reach still qualifies if it
                        // lies inside the spline's bounds.
                        paths.Add(item);
                    }

                    continue;
                }
            }

            return paths.Count;
        }

        /// <summary>
        /// Clears the list and refills it from the camera-zone list only. A path is added when
        /// either end node is closer in straight-line distance than the spline's total length; with
        /// a length of 10 and ends 12 and 8 away, the second test adds it.
        /// </summary>
        public static int PathsWithinDistanceIncludingCameraPaths(ref List<PathBase> paths, UnityEngine.Vector3 position, bool snapToOnLoad)
        {
            paths.Clear();

            List<PathBase> pathListToCheck = pathManagerInstance.cameraPaths;

            //If within min distance, no need for a grace range...
            for (int i = 0; i < pathListToCheck.Count; i++)
            {
                PathBase item = pathListToCheck[i];

                if (item.PathIsValid == false)
                {
                    continue;
                }

                if (UnityEngine.Vector3.Distance(position, item.GetNodeWrapped(0).preferedPosition) < item.SplineTotalLength)
                {
                    paths.Add(item);
                }
                else if(UnityEngine.Vector3.Distance(position, item.GetNodeWrapped(item.TotalNodes - 1).preferedPosition) < item.SplineTotalLength)
                {
                    paths.Add(item);
                }
            }

            return paths.Count;
        }

        /// <summary>
        /// One temporary path shared by every caller, created on first use and reused; each
        /// SetTemporaryPath call reshapes it for the newest target.
        /// </summary>
        private static PathBase m_TempPath = null;
        /// <summary>
        /// Its four nodes in spline order: behind the character, the character, the join point on
        /// the target path, and the target node.
        /// </summary>
        private static PathNode[] m_TempPathNodes = new PathNode[4];

        /// <summary>
        /// Builds or reshapes the temporary path that leads from the character onto targetPath
        /// along snapToDir.
        /// </summary>
        private static void SetTemporaryPath(PathBase targetPath, UnityEngine.Vector3 playerPos, UnityEngine.Vector3 snapToDir)
        {
            // First use creates the object and copies floor detection and extra vertical bounds
            // from this first target; later calls keep those settings and the parent.
            if (m_TempPath == null)
            {
                var pathRoot = new GameObject();
                pathRoot.name = "Temp Path";
                m_TempPath = pathRoot.AddComponent<PathBase>();

                m_TempPath.detectFloor = targetPath.detectFloor;
                m_TempPath.detectFloorMask = targetPath.detectFloorMask;
                m_TempPath.detectFloorStartUpOffset = targetPath.detectFloorStartUpOffset;
                m_TempPath.m_TempPath = true;
                m_TempPath.extraBoundsY = targetPath.extraBoundsY;

                pathRoot.transform.parent = targetPath.transform;
                pathRoot.transform.position = Vector3.zero;
                pathRoot.transform.localScale = Vector3.one;
                pathRoot.transform.rotation = Quaternion.identity;

                //Create nodes...
                var node = new GameObject();
                node.transform.parent = pathRoot.transform;
                node.transform.position = Vector3.zero ;
                node.transform.localScale = Vector3.one;
                node.transform.rotation = Quaternion.identity;
                m_TempPathNodes[0] = node.AddComponent<PathNode>();
                m_TempPathNodes[0].Initialise(m_TempPath);

                var node2 = new GameObject();
                node2.transform.parent = pathRoot.transform;
                node2.transform.position = Vector3.zero;
                node2.transform.localScale = Vector3.one;
                node2.transform.rotation = Quaternion.identity;
                m_TempPathNodes[1] = node2.AddComponent<PathNode>();
                m_TempPathNodes[1].Initialise(m_TempPath);

                var node3 = new GameObject();
                node3.transform.parent = pathRoot.transform;
                node3.transform.position = Vector3.zero;
                node3.transform.localScale = Vector3.one;
                node3.transform.rotation = Quaternion.identity;
                m_TempPathNodes[2] = node3.AddComponent<PathNode>();
                m_TempPathNodes[2].Initialise(m_TempPath);

                var node4 = new GameObject();
                node4.transform.parent = pathRoot.transform;
                node4.transform.position = Vector3.zero;
                node4.transform.localScale = Vector3.one;
                node4.transform.rotation = Quaternion.identity;
                m_TempPathNodes[3] = node4.AddComponent<PathNode>();
                m_TempPathNodes[3].Initialise(m_TempPath);

                m_TempPath.InitialiseRuntimeData(true); //forceRequest...
            }

            m_TempPath.m_TempPathTarget = targetPath;

            // The root is moved before the nodes are placed: nodes are set by world position, so
            // moving the parent afterwards would shift them.
            m_TempPath.transform.position = new UnityEngine.Vector3(0, targetPath.transform.position.y, 0);

            //find the forward pos to snap to...
            int index = targetPath.FindNodeIndexFromPoint(playerPos);
            // If the nearest node lies behind the input direction, a neighbour ahead is tried, the
            // previous one first and then the next; with none ahead, the temporary path is
            // destroyed.
            if (MathUtils.Vec3DotIgnoreY((targetPath.GetNodeWrapped(index).preferedPosition - playerPos).normalized, snapToDir) < 0.0f)
            {
                if ((index - 1) >= 0 && MathUtils.Vec3DotIgnoreY((targetPath.GetNodeWrapped(index - 1).preferedPosition - playerPos).normalized, snapToDir) > 0.0f)
                {
                    index--;
                }
                else if ((index + 1) < targetPath.TotalNodes && MathUtils.Vec3DotIgnoreY((targetPath.GetNodeWrapped(index + 1).preferedPosition - playerPos).normalized, snapToDir) > 0.0f)
                {
                    index++;
                }
                else
                {
                    // With no node ahead, the existing GameObject is destroyed and a new one is
                    // created on the next call.
                    UnityEngine.Object.Destroy(m_TempPath.gameObject);
                    // Destroy takes effect later in the frame, but the reference is cleared now so
                    // the next call builds a fresh path.
                    m_TempPath = null;
                    return;
                }
            }

            m_TempPathNodes[1].transform.position = playerPos;
            // The join point is the path's closest point to a probe half the distance to the
            // target node along snapToDir. Example: character at the origin, target node 10 away,
            // snapToDir +x: the probe is (5,0,0).
            m_TempPathNodes[2].transform.position = targetPath.FindClosestPosition(playerPos + snapToDir * Vector3.Distance(playerPos, targetPath.GetNodeWrapped(index).preferedPosition) * 0.5f);
            // The node behind the character mirrors the join point at the same half distance,
            // giving the spline a lead-in.
            m_TempPathNodes[0].transform.position = playerPos - UnityEngine.Vector3.Normalize(m_TempPathNodes[2].transform.position - playerPos) * Vector3.Distance(playerPos, targetPath.GetNodeWrapped(index).preferedPosition) * 0.5f;
            m_TempPathNodes[3].transform.position = targetPath.GetNodeWrapped(index).preferedPosition;

            //Update temp knot to align with the target knot...
            UnityEngine.Vector3 startPathDir = targetPath.FindClosestDirectionOnPath(m_TempPathNodes[2].transform.position).normalized;

            if(MathUtils.Vec3DotIgnoreY(snapToDir, startPathDir) < 0.0f)
            {
                startPathDir = -startPathDir; //Flip so we are more forwards...
            }

            // If the join point lands on the target node, the last node is pushed along the path
            // direction so the final segment has length.
            if(m_TempPathNodes[2].transform.position == m_TempPathNodes[3].transform.position)
            {
                //errr, just move the node in the dir...
                float magn = Vector3.Distance(m_TempPathNodes[0].transform.position, m_TempPathNodes[1].transform.position);
                m_TempPathNodes[3].transform.position += startPathDir * magn;
            }

            // The start control points back against snapToDir by half the character-to-target
            // distance; the end control takes the unit path direction.
            var pathOut = -snapToDir.normalized * Vector3.Distance(m_TempPathNodes[1].transform.position, m_TempPathNodes[3].transform.position) * 0.5f;
            m_TempPath.SetSplineEndControlOffset(0, pathOut);
            // Stored so IsInsidePath can drop the temporary path when the input turns against it.
            m_TempPath.m_TempPathDir = snapToDir;
            

            m_TempPath.SetSplineEndControlOffset(1, startPathDir);

            UnityEngine.Vector3 targetPathDir = targetPath.GetClosestNodesDirectionToPoint(playerPos);

            if (MathUtils.Vec3DotIgnoreY(snapToDir, targetPathDir) < 0.0f)
            {
                targetPathDir = -targetPathDir; //Flip so we are more forwards...
            }

            // Flipped to point with the input, for the same backtrack test in IsInsidePath.
            m_TempPath.m_TargetPathDir = targetPathDir;

            // Rebuilt on every call because the nodes have moved.
            m_TempPath.InitialiseRuntimeData(true); //forceRequest...
        }

        /// <summary>
        /// Rebuilds the candidate list from m_PathsWithinPlayerBounds, so that list must be filled
        /// first.
        /// </summary>
        private static void PopulatePathInfo(UnityEngine.Vector3 position, bool isMainPlayer, AssetTagID id, PathBase prevPath)
        {
            m_PotentialPathInfo.Clear();

            for (int i = 0; i < m_PathsWithinPlayerBounds.Count; ++i)
            {
                InitPathInfo(m_PathsWithinPlayerBounds[i], position, isMainPlayer, id, prevPath);
            }
        }

        /// <summary>
        /// Candidate data for one path in one search. Plus and minus are the sample points on
        /// either side of the character's closest spline time; minus is only set when ForkedPath is
        /// true.
        /// </summary>
        private struct PathInfo
        {
            public PathBase Path;
            public UnityEngine.Vector3 PlayerToPathDir;
            public UnityEngine.Vector3 PlayerToPathPlusSnapDir;
            public UnityEngine.Vector3 PlayerToPathMinusSnapDir;
            public UnityEngine.Vector3 PlusPathSnapToIntersect;
            public UnityEngine.Vector3 MinusPathSnapToIntersect;
            public bool ActivePath;
            public bool ForkedPath;

            public PathInfo(PathBase path, UnityEngine.Vector3 playerToPlusPathDir, UnityEngine.Vector3 pathSnapToPos, UnityEngine.Vector3 playerToPathDir, bool activePath, bool forkedPath = false)
            {
                Path = path;
                PlayerToPathPlusSnapDir = playerToPlusPathDir;
                PlayerToPathDir = playerToPathDir;
                // Flattened so the perpendicular built in CalculateClosestAnglePath stays
                // horizontal.
                PlayerToPathDir.y = 0.0f;
                ActivePath = activePath;
                PlusPathSnapToIntersect = pathSnapToPos;
                ForkedPath = forkedPath;
                PlayerToPathMinusSnapDir = UnityEngine.Vector3.zero;
                MinusPathSnapToIntersect = UnityEngine.Vector3.zero;
            }

            /// <summary>
            /// Equality by path only, which lets InitPathInfo skip duplicates.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                return ((PathInfo)obj).Path == Path;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        static int sloooowDown = 0;
        /// <summary>
        /// Example: 2 camera paths, 5 player paths, 9 active paths, 3 searches and 1 generation
        /// give "Paths: C:2 P:5 (x9) PerFrame:x3 x1".
        /// </summary>
        public string GetDebugCamInfo()
        {
            return string.Format(
                "Paths: C:{0} P:{1} (x{2}) PerFrame:x{3} x{4}",
                cameraPaths.Count,
                playerPaths.Count,
                ActiveItems.Count,
                PathManager.TotalSearchesThisFrame, 
                TotalPathGenerationThisFrameMidGame);
        }

        /// <summary>
        /// Sorts a new path into the player and camera-zone lists by its settings at registration
        /// time; a path can be in both.
        /// </summary>
        public override void OnAdd(PathBase item)
        {
            base.OnAdd(item);

            if (item.playerCanUsePath)
            {
                playerPaths.Add(item);
            }

            if(item.m_PathType == PathBase.ePathType.CameraZone)
            {
                cameraPaths.Add(item);
            }
        }

        /// <summary>
        /// Removes the path from whichever of the two lists holds it.
        /// </summary>
        public override void OnRemove(PathBase item)
        {
            base.OnRemove(item);

            if(playerPaths.Contains(item))
            {
                playerPaths.Remove(item);
            }

            if (cameraPaths.Contains(item))
            {
                cameraPaths.Remove(item);
            }
        }
    }
}
