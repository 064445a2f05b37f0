using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using brivatia;

namespace brivatia
{
    // PathBase represents the path we're on, so this is just a wrapper around it that does magnetism
    public class EntityComponentPathFollower : EntityComponent
    {
        /// <summary>
        /// Seconds over which alignment blends from the character's position to the path axis; zero
        /// or less disables the blend and the snap is immediate.
        /// </summary>
        [Header("How long we lerp towards new path, rather than snapping straight away")]
        public float snapToPathPeriod = 0.5f;

        /// <summary>
        /// Cleared on the first update that has a state-driven character, so the hard snap in
        /// CalculateZonePathAlignment applies only on the frames before that.
        /// </summary>
        private bool snapToOnLoad = true;
        private bool snapToPathImmediate = true;

        // Properties:
        public Vector3 currentPathPosition {get;set;}
        public Vector3 currentPathFacing {get;set;}
        public float currentPathFacingYaw {get;set;}
        public float currentPathYaw {get;set;}
        public float currentPathSplineTime {get;set;}
        public int lastPathIterations { get; set; }
        public float RatioAlongPath { get; set; }
        
        private ZoneBase currentZone;
        private ShapePrimitive currentShapeInZone;
        private PathBase currentPath;        
        private StateDrivenCharacterBase characterBase;
        private float timeOnPath;
        public int disablePathFollowing;
        
        /// <summary>
        /// Closest spline time per nearby path, rebuilt each update only for the camera's source
        /// entity; for other owners it stays empty, so IsInPathCameraZone returns false and
        /// GetClosestPathTime returns -1.
        /// </summary>
        private Dictionary<PathBase, float> m_ClosestPointOnPath = new Dictionary<PathBase, float>();

        public override void OnOwnerComponentsInitialised()
        {
            base.OnOwnerComponentsInitialised();

            if(owner is EntityAnimated)
            {
                var animated = owner as EntityAnimated;
                characterBase = animated.SpawnedStateDrivenBase;
            }
        }

        public override void OnReset()
        {
            base.OnReset();

            disablePathFollowing=0;
        }

        public bool IsFollowingPath(PathBase path)
        {
            return path == currentPath;
        }

        public bool IsFollowingOrJoiningPath(PathBase path)
        {
            // Also true for a path we are being pulled toward but have not yet joined.
            return path != null && (path == currentPath || path == path_within_use_distance);
        }

        public bool IsInPathCameraZone(PathBase path, Vector3 position)
        {
            // Paths not in the cache are treated as outside the camera zone.
            if(!path || !m_ClosestPointOnPath.ContainsKey(path))
            {
                return false;
            }
            
            m_ClosestPointOnPath.TryGetValue(path, out float closest_t);

            if(path.SplinePosition(closest_t, out Vector3 path_pos))
            {
                // Outside the vertical band around the spline point, extraBoundsY above or below,
                // counts as outside the zone even if the horizontal distance is close enough.
                if(Mathf.Abs(position.y - path_pos.y) > path.extraBoundsY)
                {
                    return false;
                }
            }

            // The spline ends (t of exactly 0 or 1) mean the closest point was clamped, so the
            // position lies beyond the path and is not inside its camera zone.
            return path.m_PathType==PathBase.ePathType.CameraZone &&path.PlayerShortestDistanceToPath()<path.bendTowardPathDistance && closest_t!=0.0f && closest_t!=1.0f;
        }
        
        public PathBase GetCurrentPath()
        {
            return currentPath;
        }
        public void ExitCurrentPath()
        {
            currentPath=null;
        }

        // Are we snapping / locking to paths
        private bool IsPathFollowingActive()
        {
            return disablePathFollowing == 0;
        }
        public override void OnUpdate(float elapsed)
        {            
            // IsInsidePath also fills path_within_use_distance, which the pull logic below relies
            // on; it is skipped while following is disabled, so that field keeps its previous
            // value then.
            bool inside = IsPathFollowingActive() && PathManager.IsInsidePath(OwnerPositionTracker.position, out path_within_use_distance, OwnerPositionTracker.forward, owner is EntityPlayer, owner.assetTagID, currentPath, snapToOnLoad, snapToPathImmediate);

            // Allows players to move straight out of a zone using no input (if there's no impedence they should be able to do it instantly). They just need to walk in the direction of the path.
          
            // We use currentPath.gameObject.activeSelf and currentPath.isActiveAndEnabled as it ensures we don't strand the player on disable.
            if (currentPath && currentPath.isActiveAndEnabled && !currentPath.m_TempPath && !inside && IsPathFollowingActive() && currentPath.IsWithinBounds(OwnerPositionTracker.position)) 
            {
                // Keep a path we are already on alive while we stay within its bounds, so brief
                // misses from IsInsidePath do not drop the player off it.
                path_within_use_distance=currentPath;
                inside = true;
            }
            
            if (inside)
            {
                // Pull Player Towards Path from Inside
                if(path_within_use_distance!=null && !IsFollowingPath(path_within_use_distance) && characterBase)
                {
                    PullTowardPath();
                }
            }
            else
            {
                // Null any path state as we're no longer on the path

                SetRestrictedPathState(false);
                // Leaving every path must release any yaw restriction or blocker set while being
                // pulled, otherwise the character stays steered.
                if (characterBase) characterBase.SetBlockerPath(false);

                if (currentPath)
                {
                    ExitCurrentPath();
                }

                // Only set Zone down below if we haven't found a path - we can't be on a path and a zone simultaneously
                if (owner is EntityPlayer)
                {
                    ZoneBase newZone = null;
                    // Keep current zone
                    if (currentZone && currentZone.isActiveAndEnabled && currentZone.IsInside(owner.WorldPosition))
                        newZone = currentZone;
                    // The current zone is kept first so overlapping restrict shapes don't make the
                    // zone flicker between them.
                    if (newZone == null && ShapeManager.IsInside("restrict_player_path", owner.WorldPosition, out currentShapeInZone))
                    {
                        newZone = currentShapeInZone ? currentShapeInZone.ownedByZone : null;
                    }

                    // Bit of a hack but only allow restrict player zones to have a secondary path that we don't call splines on due to collider limitation
                    if (newZone && newZone.GetComponentInChildren<PathBase>())
                        newZone = null;

                    // We have no zone, null it out
                    if (currentZone != newZone)
                        OnEnterZone(newZone);
                    else if (currentZone && newZone == null)
                        OnEnterZone(null);
                }
            }
            // Runs whether or not a path was found this frame, so a zone or path set above is
            // aligned in the same update.
            CalculateZonePathAlignment(elapsed);
           
            // timeOnPath drives the snap blend; resetting it when off every path makes the next
            // join blend in again.
            if (IsFollowingPathOrZoneCentre)
            {
                timeOnPath += elapsed;
            }
            else
            {
                timeOnPath = 0.0f;                
            }

            // Snap updates will have stopped by now
            if (characterBase) 
            {
                snapToOnLoad = false;
            }

            // Runs after alignment so the cached closest times match this frame's moved position.
            UpdatePlayerPathCacheForCamera();
        }

        public override void OnDebugUpdate(float elapsed)
        {
            base.OnDebugUpdate(elapsed);

            if(GetOwner().disableEntityUpdate)
            {
                // Because this requires update, and in debug mode entities with updates disabled will still have their
                // debug update called.
                UpdatePlayerPathCacheForCamera();
            }
        }

        private void UpdatePlayerPathCacheForCamera()
        {
            // The camera override entity, when set, takes priority over the current player as the
            // source for the camera cache.
            EntityBase source_player = AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity ? AppManagerSomerville.singleton.gameSettings.OverrideCurrentCameraEntity : AppManagerSomerville.singleton.gameSettings.currentPlayerEntity;

            // currentPath will deactivate beyond budget distance set by player path, meaning we can't test close ups.
            // Only update this if this is the player - other entities don't need this
            if(owner == source_player ) 
            {
                // Grab all paths within range, including child ones as that influences the player camera.
                PathManager.PathsWithinDistanceIncludingCameraPaths(ref PathManager.m_PathsWithinPlayerBounds, OwnerPositionTracker.position, false);

                // Cache the closest point on every path
                m_ClosestPointOnPath.Clear();

                foreach(var p in PathManager.m_PathsWithinPlayerBounds)
                {
                    float path_t = p.FindClosestSplineTime(OwnerPositionTracker.position);
                    // Each path appears once in the list; Add would throw on a duplicate key.
                    m_ClosestPointOnPath.Add(p, path_t);
                }
            }
        }

        private void OnEnterZone(ZoneBase zone)
        {
            currentZone = zone;
            // A zone with a child path is followed via that path; a zone without one is followed
            // along its shape's local Z axis.
            currentPath = zone ? zone.GetComponentInChildren<PathBase>() : null;            
        }
        
        // It would be probably be cleaner to make a better options system, but this covers paths/zones to sync camera vertical movement.
        public bool GetYawLock(out float lockYaw)
        {
            // We don't use IsFollowingPathOrZoneCentre as we want paths to have camera lock attached.
            lockYaw = currentPathFacingYaw;
            // Only zones lock the camera yaw; a path alone returns false, though lockYaw is still
            // written.
            return currentZone != null;
        }
        
        private void CalculateZonePathAlignment(float elapsed)
        {
            if (!IsFollowingPathOrZoneCentre)
            {
                return;
            }

            // Zone branch: relies on currentShapeInZone having been set when the zone was entered.
            if (currentPath == null)
            {
                SetRestrictedPathState(false);
                characterBase.SetBlockerPath(false);

                Quaternion boxRotation = currentShapeInZone.transform.rotation;
                Vector3 local = Quaternion.Inverse(boxRotation) * (OwnerPositionTracker.position - currentShapeInZone.transform.position);
                // Zeroing local X projects the position onto the shape's centre line along its
                // local Z axis.
                local.x = 0.0f;

                // Ratio is relative to the shape centre, so with localScale.z of 10 a local z of
                // 2.5 gives 0.25, and it can be negative.
                RatioAlongPath = local.z/currentShapeInZone.transform.localScale.z;

                local = boxRotation * local + currentShapeInZone.transform.position;
                
                currentPathPosition = local;
                currentPathFacing = boxRotation * Vector3.forward;
                currentPathYaw = Quaternion.FromToRotation(Vector3.forward, currentPathFacing).eulerAngles.y;

                // Allow direction reversal based on forward input
                if (Vector3.Angle(OwnerPositionTracker.forward, currentPathFacing) > 90.0f)
                {
                    currentPathFacing = -currentPathFacing;
                }

                currentPathFacingYaw = Quaternion.FromToRotation(Vector3.forward, currentPathFacing).eulerAngles.y;
            }
            else // Follow path
            {
                SetRestrictedPathState(false);
                characterBase.SetBlockerPath(false);
                
                // Missing objects are a thing
                if (!currentPath.gameObject.activeSelf)
                {
                    ExitCurrentPath();
                    return;
                }

                if(currentPath.FindClosestPositionAndDirectionOnPath(OwnerPositionTracker.position, 0, out float t_along, out Vector3 pathPosition, out Vector3 pathFacing, out int iterationsTaken))
                {
                    // RatioAlongPath takes the previous frame's spline time before
                    // currentPathSplineTime is overwritten.
                    RatioAlongPath = currentPathSplineTime;
                    currentPathSplineTime = t_along;
                    lastPathIterations = iterationsTaken;
                    currentPathPosition = pathPosition;
                    currentPathFacing = pathFacing;

                    // Will end on path join or leave
                    if(t_along < 0.01f || t_along > 0.99f)
                    {
                        ExitCurrentPath();
                        return;
                    }
                    
                    if (currentPath.m_TempPath)
                    {
                        // Temp paths can expand for camera, we should nullify this so it's always aligned to the spline.
                        currentPathYaw = Quaternion.FromToRotation(Vector3.forward, currentPath.m_TempPathDir).eulerAngles.y;
                        // Both yaws are in 0..360, so the larger of the temp direction and spline
                        // facing is kept.
                        if(currentPathYaw < Quaternion.FromToRotation(Vector3.forward, currentPathFacing).eulerAngles.y)
                        {
                            currentPathYaw = Quaternion.FromToRotation(Vector3.forward, currentPathFacing).eulerAngles.y;
                        }
                    }
                    else
                    {
                        currentPathYaw = Quaternion.FromToRotation(Vector3.forward, currentPathFacing).eulerAngles.y;
                    }
                    
                    // Allow direction reversal based on forward input
                    if (Vector3.Angle(OwnerPositionTracker.forward, currentPathFacing) > 90.0f)
                    {
                        currentPathFacing = -currentPathFacing;
                    }

                    currentPathFacingYaw = Quaternion.FromToRotation(Vector3.forward, currentPathFacing).eulerAngles.y;
                }
                else // Couldn't find path anymore - path is likely disabled but it won't know about paths to follow for a while
                {
                    Debug.Log("Failed to find path");
                }
            }

            // Do Magnetism
            
            Vector3 pos = currentPathPosition;
            // Only horizontal alignment; jumping and falling are left to the character.
            pos.y = OwnerPositionTracker.position.y; // Won't be using magnetism on Y axis for this

            if(HelperEditorSettings.DebugShowPath)
            {
                DebugManager.DrawArrow(OwnerPositionTracker.position, currentPathPosition);
            }

            Vector3 aligned = Utils.AlignToFlatAxis(pos, currentPathFacing, OwnerPositionTracker.position);

            // First time only, snap to axis with a lerp over time
            float alpha = 1.0f;
            // Example: with a period of 0.5 and timeOnPath of 0.25, alpha is 0.5 and the character
            // moves half way to the axis this frame.
            if(timeOnPath < snapToPathPeriod && snapToPathPeriod > 0.0f)
            {
                alpha = timeOnPath / snapToPathPeriod;
            }
            OwnerPositionTracker.position = Vector3.Lerp(OwnerPositionTracker.position, aligned, alpha);

            if(snapToOnLoad)
            {
                // On load the blend is skipped so the character starts exactly on the axis.
                OwnerPositionTracker.position = aligned;
            }
        }

        public bool IsFollowingPathOrZoneCentre
        {
            get { return currentZone != null || currentPath != null; }
        }
        
        // Function can be used to draw out current line the character is on and it's position
        public bool DebugOnlyIsOn2DPath(out Vector3 positionOnPath, out Vector3 facingAlongPath)
        {
            positionOnPath = currentPathPosition;
            facingAlongPath = currentPathFacing;

            return IsFollowingPathOrZoneCentre;
        }
        
        // return settings we're being asked for AND if we're preventing them from being unset due to path logic. 
        public CameraSettings GetCameraSettings(ref bool keepOverridesActive)
        {
            if(currentPath)
            {
                keepOverridesActive = currentPath.cameraMode==PathBase.eCameraMode.KeepOveridesAfterLeavingPath;
                return currentPath.overrideCameraSettings;
            }
            return null;
        }

        public ZoneBase GetCurrentZone()
        {
            return currentZone;
        }

        public override bool GetDebug(out string text)
        {
            if(IsFollowingPathOrZoneCentre)
            {
                if(currentPath)
                {
                    text = string.Format("AxisLock(Path):[{0}:x{1}]", currentPath.name, lastPathIterations);
                }
                else
                {
                    text = string.Format("AxisLock(Zone):[{0}]", currentZone.name);
                }

                text += string.Format(", Along:{0:0.0}", RatioAlongPath);

                text = string.Format("OnPath:[{0}]", text);
                return true;
            }

            text = "";
            return false;
        }

        public float GetLastPathTime()
        {
            if(currentPath)
            {
                return currentPathSplineTime;
            }
            return -1.0f;
        }
        
        public float GetClosestPathTime(PathBase path)
        {
            if(m_ClosestPointOnPath.TryGetValue(path, out float t))
            {
                return t;
            }    

            return -1.0f;
        }

        public bool IsFacingForwardAlongPath()
        {
            if(IsFollowingPathOrZoneCentre)
            {
                // True when the owner's yaw is within 90 degrees of the path's own direction, not
                // the reversed facing.
                return Mathf.Abs(Mathf.DeltaAngle(OwnerPositionTracker.rotation.eulerAngles.y, currentPathYaw)) <= 90.0f;
            }
            return false;
        }

        public float GetLegalYaw(float yaw)
        {
            if(IsFollowingPathOrZoneCentre)
            {
                float delta = Mathf.Abs(Mathf.DeltaAngle(yaw, currentPathFacingYaw));
                if(delta <= 90.0f)
                {
                    return currentPathFacingYaw;
                }
                else
                {
                    // Yaws more than 90 degrees away are snapped to the opposite direction of the
                    // path, in the range -180..180.
                    return Utils.NormaliseDegrees180(currentPathFacingYaw + 180.0f);
                }
            }
            return yaw;
        }

        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
            // Going back to a level might keep the player stuck beyond the path if we don't null it out
            timeOnPath = 0.0f;

            // Clearing both path and zone and resetting timeOnPath makes the next join blend in
            // again.
            currentPath = null;
            currentZone = null;
            currentShapeInZone = null;


        }

        // Return a position aligned the path and the closest path and yaw used to calculate that position
        public bool CalcAlignedPosition(ref Vector3 position)
        {
            if (IsFollowingPathOrZoneCentre)
            {
                if (currentPath == null)
                {
                    Quaternion boxRotation = currentShapeInZone.transform.rotation;
                    Vector3 local = Quaternion.Inverse(boxRotation) * (position - currentShapeInZone.transform.position);
                    local.x = 0.0f;
                    local = boxRotation * local + currentShapeInZone.transform.position;
                    position = local;
                    return true;
                }
                else
                {
                    return currentPath.FindClosestPositionAndDirectionOnPath(position, 0, out float t_along, out position, out Vector3 pathFacing, out int iterationsTaken);
                }
            }

            return false;
        }

        public void SetRestrictedPathState(bool restrict, Vector3? restrictDir1=null, Vector3? restrictDir2=null, bool allow180=false)
        {
            // Slightly hacky. It might be better to use delegate subscription pattern to that PathFollwoerEntity can have references to timeline events
            if(!characterBase)
            {
                // We could send warnings if used for a certain purpose (timeline event in editor only)
                return;
            }

            if(restrict)
            {
                // The 180 restriction is set only once per restricted spell; repeated calls just
                // update the yaw bounds.
                if(!m_OnRestrictedPath)
                {
                    if(!allow180)
                    {
                        characterBase.Set180Restricted("EntityComponentPathFollower: Path join code");
                    }
                    m_OnRestrictedPath = true;
                }

                // If we've provided restrit dirs, use them since they're the only ones that have been vetted for alignment.
                if (restrictDir1.HasValue && restrictDir2.HasValue)
                {
                    characterBase.SetRestrictedYawBetweenDirectionVectors(restrictDir1.Value, restrictDir2.Value, true);
                }
            }
            else
            {
                // Undoing both restrictions only when we set them avoids clearing restrictions
                // owned by other systems.
                if(m_OnRestrictedPath)
                {
                    characterBase.SetRestrictYaw(false);
                    characterBase.Set180Restricted("EntityComponentPathFollower: Path join code", false);
                    m_OnRestrictedPath = false;
                }
            }
        }

        private void PullTowardPath()
        {
            PlayerCharacterInputState input = characterBase.GetHistoricInput(0);
            Vector3 camera_relative_dir = new Vector3(input.cameraFloorAligned3dMovementX, 0.0f, input.cameraFloorAligned3dMovementZ).normalized;

            if(path_within_use_distance.FindClosestPositionAndDirectionOnPath(OwnerPositionTracker.position, 0, out float t_along, out Vector3 pathPosition, out Vector3 pathFacing, out int iterationsTaken))
            {
                Vector3 player_dir = OwnerPositionTracker.position;
                player_dir.y = 0.0f;
                pathPosition.y = 0.0f;
                pathFacing.y = 0.0f;

                float distance = Vector3.Distance(pathPosition, player_dir);
                var path_current_dir =  Vector3.Normalize(pathPosition - player_dir);
                Vector3 real_path_dir = pathFacing;
                
                // Within 0.2 units of an ordinary path the player joins it; blockers and funnels
                // never join and keep steering.
                if(distance > 0.2f || path_within_use_distance.m_PathType==PathBase.ePathType.Blocker || path_within_use_distance.m_PathType==PathBase.ePathType.Funnel)
                {
                    if(t_along < 0.01f || t_along > 0.99f) // We can be too close to the path to calc it's facing; don't redirect, this means we snap onto the path. Node end bugs may occur!
                    {
                        SetRestrictedPathState(false);
                        characterBase.SetBlockerPath(false);
                        return;
                    }

                    // Horizontal perpendicular to the path facing, rotated 90 degrees about Y.
                    var dir = new Vector3(pathFacing.z, pathFacing.y, -pathFacing.x);

                    if(Vector3.Dot(camera_relative_dir, pathFacing) < 0.0f) // Ensure we're following the path in the direction we're facing
                    {
                        pathFacing=-pathFacing;
                    }

                    if(((path_within_use_distance.m_PathType != PathBase.ePathType.Blocker) && Vector3.Dot(path_current_dir, dir) < 0.0f) || 
                        (path_within_use_distance.m_PathType == PathBase.ePathType.Blocker && path_within_use_distance.m_BlockerPathDirection == PathBase.eBlockerPathDirection.Both && Vector3.Dot(path_current_dir, dir) < 0.0f)
                        || (path_within_use_distance.m_PathType == PathBase.ePathType.Blocker && path_within_use_distance.m_BlockerPathDirection == PathBase.eBlockerPathDirection.Left)) // Ensure the direction we pull is dependent on where the player is standing
                    {
                        dir=-dir;
                    }

                    // Bends the pull direction toward the path facing as the player nears it: at
                    // distance zero the result is the path facing, at bendTowardPathDistance it is
                    // straight at the path.
                    Vector3 new_dir = MathUtils.Pow(Quaternion.FromToRotation(-dir, pathFacing), 1.0f-(distance / path_within_use_distance.bendTowardPathDistance)) * -dir;

                    Debug.DrawLine(OwnerPositionTracker.position, OwnerPositionTracker.position + dir, Color.magenta);
                    Debug.DrawLine(OwnerPositionTracker.position, OwnerPositionTracker.position + new_dir, Color.red);
                    Debug.DrawLine(OwnerPositionTracker.position, OwnerPositionTracker.position + pathFacing, Color.green);

                    if (path_within_use_distance.m_PathType == PathBase.ePathType.Blocker)
                    {
                        if(path_within_use_distance.m_BlockerPathDirection == PathBase.eBlockerPathDirection.Both)
						{
                            // Stop pulling the player if they reach the destination
                            if (Vector3.Distance(new Vector3(pathPosition.x, OwnerPositionTracker.position.y, pathPosition.z), OwnerPositionTracker.position) > path_within_use_distance.bendTowardPathDistance - 0.1f)
                            {
                                characterBase.SetBlockerPath(true, pathFacing.normalized, dir.normalized, path_within_use_distance.m_BlockerPathType);
                            }
                            else
                            {
                                characterBase.SetBlockerPath(false);
                            }

                            // We still snap to the path in the stop case
                            if (path_within_use_distance.m_BlockerPathType == PathBase.eBlockerPathType.Stop)
                            {
                                // Stop blockers use the inverse bend, so the restriction points
                                // toward the path more the further away the player is.
                                new_dir = MathUtils.Pow(Quaternion.FromToRotation(-dir, pathFacing), (distance / path_within_use_distance.bendTowardPathDistance)) * -dir;
                                SetRestrictedPathState(true, new_dir, dir, true);
                            }                            
                        }
                        else
                        {
                            // Stop pulling the player if they reach the destination
                            if (Vector3.Distance(new Vector3(pathPosition.x, OwnerPositionTracker.position.y, pathPosition.z), OwnerPositionTracker.position) < 0.1f)
                            {
                                characterBase.SetBlockerPath(true, pathFacing.normalized, dir.normalized, path_within_use_distance.m_BlockerPathType);
                            }
                            else
                            {
                                characterBase.SetBlockerPath(false);
                            }

                            if (path_within_use_distance.m_BlockerPathType == PathBase.eBlockerPathType.Stop)
                            {
                                SetRestrictedPathState(true, new_dir, dir, true);
                            }
                        }
                    }
                    else if (path_within_use_distance.m_PathType == PathBase.ePathType.Funnel)
                    {
                        if (Vector3.Dot(path_current_dir, dir) < 0.0f)
                        {
                            dir = -dir;
                        }

                        new_dir = MathUtils.Pow(Quaternion.FromToRotation(-dir, pathFacing), (distance / path_within_use_distance.bendTowardPathDistance)) * -dir;

                        int currentNodeIndex = -1;
                        path_within_use_distance.FindClosestNode(player_dir, ref currentNodeIndex);

                        // The closest node decides which way the funnel opens: node 0 uses the
                        // path direction, any other node the reverse.
                        Vector3 funnelDir = currentNodeIndex == 0 ? real_path_dir : -real_path_dir;
                        Debug.DrawLine(OwnerPositionTracker.position, OwnerPositionTracker.position + funnelDir, (Vector3.Dot(funnelDir, camera_relative_dir) < 0.0f) ? Color.yellow : Color.red);

                        // Only permit funnel pulling if we're not trying to move into the background
                        if(Vector3.Dot(funnelDir, camera_relative_dir) > 0.1f)
                        {
                            SetRestrictedPathState(true, new_dir, dir, true);
                        }

                    }
                    else
                    {
                        SetRestrictedPathState(true, new_dir, pathFacing);
                        // Pull speed scales with horizontal speed and falls to zero at
                        // bendTowardPathDistance; Y is left untouched.
                        player_dir = Vector3.MoveTowards(player_dir, pathPosition, (owner.HorizantalSpeed * (1.0f - (distance / path_within_use_distance.bendTowardPathDistance))) * path_within_use_distance.pathPullForce * Time.deltaTime);
                        OwnerPositionTracker.position = new Vector3(player_dir.x, OwnerPositionTracker.position.y, player_dir.z);
                        return;
                    }
                }
                else
                {
                    timeOnPath = 0.0f;
                    // Joining here sets currentPath without a zone, and timeOnPath is reset so the
                    // snap blends in.
                    currentPath = path_within_use_distance;
                    currentZone = null;
                    SetRestrictedPathState(false);
                    characterBase.SetBlockerPath(false);
                }
            }
            else
            {
                // We're not within distance to join this path and we can't pull towrads it, but it's not ot be used so we update the cache here to draw it out
                timeOnPath = 0.0f;
                currentPath = path_within_use_distance;
                currentZone = null;
                SetRestrictedPathState(false);
                characterBase.SetBlockerPath(false);
            }
        }

        private bool m_OnRestrictedPath;
        private PathBase path_within_use_distance;
    }
}
