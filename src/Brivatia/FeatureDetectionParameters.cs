using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class FeatureDetectionParameters : MonoBehaviour
    {
        // (This does not include character rigid body capsule height, component mantel height since we detect rayleigh floor at character's feet)
        public float characterHeight = 1.8f;

        [Header("Blocker Detection")]
        public float maxAlertBlockerDistance = 0.4f;
        public float minAlertBlockerDistance = 1.4f; // At what point do we stand up straight
        public bool debugShowBlockerDetection;
        public bool debugShowSideObstacleDetection;

        [Header("Blockers that we might be able to mantel up")]
        // Upwards raycast from blocker edge
        public float reportBlockerHeightUpTo = 4.0f;
        public float raycastUpDownOffsetFromEdge = 0.05f;

        [Header("Add blocker raycast origins here")]
        public float blockerRaycastDistance = 4f;
        public float blockerSphereRadius = 0.2f;
        public Vector3 blockerRaycast = new Vector3(0f, 1f, 0f);
        [Header("Do we also send a ray cast to check there is room for the character to mantel into?")]
        public bool checkSpaceToMantelInto = true;

        public float spaceToMantelIntoOffsetY = 0.6f;

        public float spaceToMantelIntoSphereRadius = 0.4f;

        public float spaceToMantelRayCastDistance = 0.5f;

        [Header("Ledge/Sheer Drop Detection")]
        // Whether the ledge drop should be reported at all, 99% yes, except in case like moving mantling
        // To avoid we somehow admitting the ledge nearby as our position is on the ledge.
        public bool reportLedgeDistance = true;

        [Header("Can this character mantle and vault?")]
        public bool _detectMantle = true;
        public bool _detectVaults = true;
        [HideInInspector]
        public bool detectMantle;
        [HideInInspector]
        public bool detectVaults;
        [HideInInspector]
        public float forcedMantelDirection = -1;
        public float maxSheerDropRayCastDepth = 32;

        // Determines our depth samples projection scale along the forward direction
        public Vector2 ledgeDetectorLookAheadIdleMoving = new Vector2(1f, 6f);
        // Determines (and reduces per iteration) the step along the forward direction of the next descent sample from the last/initial position
        public float CurrentLedgeDetectorLookAhead { get; set; } = 5;
        // Generally our sample either looks up or straight, enhance variety here for downwards sampling / ledge detection
        public float ledgeDetectorLookAheadOffsetY = 0.5f;
        public int maxLedgeDetectionDownRayCasts = 4;

        protected Vector3 IntendedDirectionFlat { get; set; }
        protected bool IntendedDirectionValid; // If we have a valid intended direction - we use within Cross Raycast
        public bool ShowAllDebug => HelperEditorSettings.DebugShowFeatureDetecting;

        public float noSheerDropDistanceValue = 1000f;
        public float noBlockerDistanceValue = 1000f;

        public float largestSheerDropToReport = 10.0f;
        public float ignoreSheerDropWhenBlockerThisClose = 2.0f;
        public float ignoreSheerDropWhenOnSlope = 10.0f;
        public float minimumSheerDropToReport = 1.0f;

        // How fast that path ahand ledge distance drops off to 0, when there is no ledge / its moving away / or we are moving
        [Header("How fast we lerp edge distance value off")]
        public float ledgeDistanceToZeroLerpRate = 16f;

        [Header("Add any side obstacle detection here, create new entries for different hands")]
        public SideObstacleData sideObstacle;

        [System.Serializable]
        public class SideObstacleData
        {
            public bool enabled; // Can turn off
            public LayerMask layerMask;
            public float rayCastOffsetZ;

            [Header("Cast out forward to the sides of player")]
            public float rayCastOffsetRightX = 0.2f;
            public float rayCastOffsetY = 1.5f;
            public float rayCastLength = 0.3f;
            public float forwardCastCollisionSphereRadius = 0.15f;

            [Header("Cast out to both sides of player - if first casts hit nothing")]
            public Vector3 neutralRotatationOffsetRight = new Vector3(0, 0, 0);
            public Vector3 sideCastOffset = new Vector3(0.01f, 1.5f, 0f);
            public float sideCastDistance = 0.5f;
            public float sideCastCollisionSphereRadius = 0.15f;

            [Header("Cast out forward low")]
            public float diagnalCastOffsetDistance = 0.5f;
            public float diagnalCastOffsetSphereRadius = 0.15f;
        }

        public LayerMask forwardBlockerMantelLayerMask;
        public LayerMask ceilingBlockerLayerMask; // Read-in layers which we avoid if we *hit* anything below reportBlockerHeightUpTo - but only for top raycast.

        public LayerMask blockerLayerMask;

        public LayerMask unwalkableGroundLayerMask;

        public LayerMask mantelBlockerLayerMask;
        public List<Vector3> blockerDetectors; // Vectors from root used to determine ray location + direction

        private const float MaxVaultThickness = 0.2f;

        public LayerMask ledgeLayerMask;
        public List<Vector3> dropDetectors; // Vectors determining position above ground to attempt raycast downwards to find-img Sheer drop

        private Vector3 characterRootPosition;
        private Quaternion characterFacingRotation;
        private Vector3 characterDirectionForward;
        private Vector3 characterDirectionRight;
        private Vector3 characterDirectionDiagonal;
        private bool isCrouchingOrCrawling;
        private bool isRunning;
        private float forwardSpeed;
        private bool isPendingRootMotionYaw;
        private bool isSwimming;

        private Vector3 CharacterTransformPoint(Vector3 localPoint) => characterFacingRotation * localPoint + characterRootPosition;

        /// <summary>
        /// Runs one detection pass and fills results. The order matters: later passes overwrite
        /// PathAheadBlocker* fields. Unwalkable ground replaces a wall or vault result, and the
        /// swimming mantle check replaces everything before it. This method always returns true.
        /// </summary>
        public bool DoDetection(Vector3 _characterRootPosition, Quaternion _characterFacingRotation, bool _isCrouchingOrCrawling, bool _isRunning, float _forwardSpeed, bool _isPendingRootMotionYaw, bool _isSwimming, ref FeatureDetectionResults results)
        {
            // Clears IsValid and the blocker type first, so a pass that finds nothing leaves None
            // rather than last frame's value.
            results.Reset();
            characterRootPosition = _characterRootPosition;
            characterFacingRotation = _characterFacingRotation;
            characterDirectionForward = characterFacingRotation * Vector3.forward;
            // The right axis includes the configurable neutral rotation, so side casts can be
            // angled away from pure right.
            characterDirectionRight = characterFacingRotation * Quaternion.Euler(sideObstacle.neutralRotatationOffsetRight) * Vector3.right;
            // Pitching forward by +45 degrees about X tilts it downward, which gives the low
            // diagonal cast used for the hands.
            characterDirectionDiagonal = characterFacingRotation * Quaternion.Euler(45, 0, 0) * Vector3.forward;
            isCrouchingOrCrawling = _isCrouchingOrCrawling;
            isRunning = _isRunning;
            forwardSpeed = _forwardSpeed;
            isPendingRootMotionYaw = _isPendingRootMotionYaw;
            isSwimming = _isSwimming;

            // Check for biggest blocker path is pushing into
            UpdateBlockerDetection(ref results);
            UpdateSideObstacleDetection(ref results);
            // This runs after blocker detection. On a hit it overwrites the blocker type, and
            // ledge detection below is then skipped.
            UpdateUnwalkableGroundDetection(ref results);

            // Only if we haven't found anything is in our way
            if (results.PathAheadBlockerType == FeatureDetectionResults.eFeatureType.None)
            {
                // Project us forwards to see if we are nearby a drop
                UpdateLedgeDetection(ref results, forwardSpeed);
            }

            // This runs last while swimming, so a puddle hit overrides any earlier result.
            if (isSwimming)
            {
                UpdateMantelOnToSedimentPuddle(ref results);
            }

            // IsValid is set only at the end, so readers of SheerDropAhead see false until every
            // pass has finished.
            results.IsValid = true;

            return true;
        }

        /// <summary>
        /// Returns the component of end - start along axis: the rotation maps axis onto +Z.
        /// Example: axis forward, start (0,0,0), end (1,2,3) gives 3.
        /// </summary>
        private float GetDistanceAlongAxis(Vector3 start, Vector3 end, Vector3 axis)
        {
            Vector3 start2end = end - start;
            start2end = Quaternion.FromToRotation(axis, Vector3.forward) * start2end;
            return start2end.z;
        }

        /// <summary>
        /// Nearest near-vertical face ahead. When nothing is hit, the defaults stay: type None,
        /// distance noBlockerDistanceValue, height 0.
        /// </summary>
        private void UpdateBlockerDetection(ref FeatureDetectionResults results)
        {
            results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.None;
            results.PathAheadBlockerDistance = noBlockerDistanceValue;
            results.PathAheadBlockerHeight = 0;

            int blockerDetectorCount = blockerDetectors.Count;
            if (blockerDetectorCount > 0)
            {
                bool hitBlocker = false;
                float pathAheadBlockerDistance = 0.0f;
                Quaternion characterFacingRotation = this.characterFacingRotation;
                Vector3 characterDirectionForward = this.characterDirectionForward;
                Vector3 raycastStart = Vector3.zero;
                Vector3 pathAheadBlockerNormal = Vector3.forward;
                for (int i = 0; i < this.blockerDetectors.Count; ++i)
                {
                    Vector3 worldBlockerRaycastOffset = characterFacingRotation * this.blockerDetectors[i] + this.characterRootPosition;

                    // The sweep reaches twice the stand-up distance. With 1.4 it reaches 2.8 m.
                    float raySphereDistance = this.minAlertBlockerDistance * 2.0f;
                    // Only hits with normal.y at or below 0.1 count, so floors and walkable slopes
                    // are not treated as walls.
                    if (Physics.SphereCast(
                        worldBlockerRaycastOffset,
                        this.blockerSphereRadius,
                        characterDirectionForward,
                        out var hitInfo,
                        raySphereDistance,
                        this.forwardBlockerMantelLayerMask.value
                        ) && hitInfo.normal.y <= 0.1f) // If it's not a sloped ground
                    {
                        if (ShowAllDebug || debugShowBlockerDetection)
                        {
                            DebugManager.DrawSphereCast(worldBlockerRaycastOffset, characterDirectionForward, this.blockerSphereRadius, raySphereDistance, HelperEditorSettings.color_SphereCast, hitInfo.point, true);
                        }

                        // Distance is measured from the root raised to this detector's height, and
                        // only along forward. Side or height offsets of the detector therefore do
                        // not add to it.
                        Vector3 objectRootPos = this.characterRootPosition + new Vector3(0, this.blockerDetectors[i].y, 0); // Raised to awkard mantle height
                        float distanceAlongAxis = GetDistanceAlongAxis(objectRootPos, hitInfo.point, characterDirectionForward);

                        // Keeps the nearest hit over all detectors. The first hit is always taken,
                        // whatever its distance.
                        if (!hitBlocker || distanceAlongAxis < pathAheadBlockerDistance)
                        {
                            hitBlocker = true;
                            pathAheadBlockerDistance = distanceAlongAxis;
                            raycastStart = hitInfo.point;
                            pathAheadBlockerNormal = hitInfo.normal;
                        }
                    }
                }

                // What blocker are we pushing into, if we are pushing into them 
                if (hitBlocker)
                {
                    // Something blocking our way
                    results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.BlockingWall;
                    results.PathAheadBlockerDistance = pathAheadBlockerDistance;
                    results.PathAheadBlockerHeight = 0;

                    #region Vault-or-Mantel Detection
                    bool detectedMantel = false;
                    if (pathAheadBlockerDistance < this.minAlertBlockerDistance)
                    {
                        // This is a good vault candidate
                        float convertedDistance = Utils.RangeToRange(pathAheadBlockerDistance, this.maxAlertBlockerDistance, this.minAlertBlockerDistance, 1f, 0f);
                    }

                    // At this point, we need to localize the point and normal - so it's reported locally relative to the root and we can adjust for skate-boarding
                    Vector3 rayCastStart = raycastStart;
                    // The reported root is the wall hit point dropped to foot level.
                    rayCastStart.y = characterRootPosition.y;
                    results.PathAheadBlockerRoot = rayCastStart;
                    results.PathAheadBlockerNormal = pathAheadBlockerNormal;

                    // if we are forcing mantel direction (i.e. for shadow mantle)
                    if (forcedMantelDirection!=-1)
                    {
                        results.PathAheadBlockerNormal = Quaternion.AngleAxis(forcedMantelDirection + 180, Vector3.up) * Vector3.forward;
                    }

                    // Cast up towards the point
                    float rayDistance = reportBlockerHeightUpTo;
                    // Steps back toward the character, so the upward ray runs just in front of the
                    // wall face rather than inside it.
                    rayCastStart += characterDirectionForward * -raycastUpDownOffsetFromEdge;

                    // If we hit something above our head though, adjust the max ceil to that
                    if (Physics.Raycast(rayCastStart, Vector3.up, out var raycastHit, reportBlockerHeightUpTo, ceilingBlockerLayerMask.value))
                    {
                        if (ShowAllDebug || debugShowBlockerDetection)
                            DebugManager.DrawArrow(rayCastStart, raycastHit.point, Color.red);
                        rayCastStart = raycastHit.point;
                        // Starts 0.1 below the ceiling hit, so the later downward ray does not
                        // begin inside the ceiling collider.
                        rayCastStart.y -= 0.1f;
                    }
                    else
                    {
                        // Keep upwards distance
                        rayCastStart.y += rayDistance;
                    }

                    // Shift back to blocker edge
                    float verticalShift = this.isSwimming ? 4 : 2;
                    // Moves forward by 2x the edge offset, or 4x when swimming. With 0.05 the net
                    // result is 0.05 past the hit point, or 0.15 when swimming, so the downward
                    // ray lands on the top of the blocker.
                    rayCastStart += characterDirectionForward * (verticalShift * raycastUpDownOffsetFromEdge);

                    // Cast down towards edge to get height
                    if (Physics.Raycast(rayCastStart, Vector3.down, out raycastHit, reportBlockerHeightUpTo, this.mantelBlockerLayerMask.value))
                    {
                        float distanceToHit = raycastHit.point.y - characterRootPosition.y;
                        // A top at or below foot level (+0.01) gives no usable height. 99 is then
                        // stored as a marker value.
                        if (distanceToHit > 0.01f)
                        {
                            if (ShowAllDebug || debugShowBlockerDetection)
                                DebugManager.DrawArrow(rayCastStart, raycastHit.point, Color.red);
                            results.PathAheadBlockerHeight = distanceToHit;
                        }
                        else
                        {
                            // Mark as too high?
                            results.PathAheadBlockerHeight = 99.0f;
                            detectedMantel = true;
                        }
                    }
                    else
                    {
                        // Mark as too high?
                        results.PathAheadBlockerHeight = 99.0f;
                        detectedMantel = true;
                    }

                    if (detectedMantel)
                    {
                        if (ShowAllDebug || debugShowBlockerDetection)
                            DebugManager.DrawArrow(rayCastStart, Vector3.down * reportBlockerHeightUpTo + rayCastStart, Color.green);
                    }


                    // Get result distances
                    float approachingDistance = results.PathAheadBlockerDistance;
                    float mantelHeight = results.PathAheadBlockerHeight;

                    // Raycast ahead from a starting height
                    rayCastStart = characterRootPosition + new Vector3(0, 1.96f, 0); // Has to be above any angled geometries highest point, but below all obstacles we could latch onto after the mantel, horiz
                    if (Physics.Raycast(rayCastStart, characterDirectionForward, out raycastHit, 0.75f, mantelBlockerLayerMask.value))
                    {
                        mantelHeight = Mathf.Min(2f, mantelHeight); // Cap mantel height
                        approachingDistance = Mathf.Min(approachingDistance, (raycastHit.point - rayCastStart).magnitude);
                        detectedMantel = false; // Reset mantel status - gives us control on if we should try to use this path anyway
                    }
                    #endregion




                    #region Space-to-Mantel Detection
                    // With the check turned off, space is assumed.
                    bool hasSpaceForMantel = !checkSpaceToMantelInto;

                    if (checkSpaceToMantelInto)
                    {
                        rayCastStart = characterRootPosition;
                        if (isSwimming)
                        {
                            rayCastStart.y += 1;
                        }
                        // The sphere centre sits at the blocker top plus the offset, raised 1 more
                        // when swimming.
                        rayCastStart.y += mantelHeight + this.spaceToMantelIntoOffsetY;

                        float sphereCastSize = this.spaceToMantelIntoSphereRadius;
                        // The start is pulled back by the radius and the length extended by the
                        // same amount. This keeps the swept reach ahead equal to
                        // spaceToMantelRayCastDistance.
                        rayCastStart -= sphereCastSize * characterDirectionForward;

                        float rayCastDistance = this.spaceToMantelRayCastDistance + sphereCastSize;
                        if (!Physics.SphereCast(rayCastStart, sphereCastSize, characterDirectionForward, out raycastHit, rayCastDistance, mantelBlockerLayerMask.value))
                        {
                            hasSpaceForMantel = true;
                        }

                        if (ShowAllDebug || debugShowBlockerDetection)
                        {
                            DebugManager.DrawSphereCast(rayCastStart, characterDirectionForward, sphereCastSize, rayCastDistance, HelperEditorSettings.color_SphereCast, raycastHit.point, !hasSpaceForMantel);
                        }
                    }
                    #endregion

                    #region Mantel-or-Vault Detection
                    if (hasSpaceForMantel && !detectedMantel)
                    {
                        if (detectMantle || detectVaults)
                        {
                            // Check dist forward from other side of obstacle
                            rayCastStart = (approachingDistance + MaxVaultThickness + 0.1f) * characterDirectionForward + characterRootPosition;
                            // Bring it back, and allow distance for character to move 
                            rayCastStart.y += mantelHeight + 0.25f;

                            // Checking if we can mantle here, if not we vault...
                            if (detectVaults && !Physics.Raycast(rayCastStart, Vector3.down, out raycastHit, 0.5f, this.mantelBlockerLayerMask.value))
                            {
                                // Can we vault? Is theres ground beyond the vault?
                                Vector3 vaultDetectionRayStart = (approachingDistance + MaxVaultThickness + 0.1f) * characterDirectionForward + characterRootPosition;
                                vaultDetectionRayStart.y += mantelHeight;

                                // The ray runs from top height down to 0.1 below the feet. A miss
                                // means the ground beyond is lower than where the character
                                // stands.
                                float raycastLength = mantelHeight + 0.1f;
                                if (!Physics.Raycast(vaultDetectionRayStart, Vector3.down, out raycastHit, raycastLength, mantelBlockerLayerMask.value))
                                {
                                    results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.VaultWithSheerDrop;
                                    if (ShowAllDebug || debugShowBlockerDetection)
                                        DebugManager.DrawArrow(vaultDetectionRayStart, Vector3.down * raycastLength + rayCastStart, Color.yellow);
                                }
                                else
                                {
                                    results.PathAheadBlockerType = detectVaults ? FeatureDetectionResults.eFeatureType.Vault : FeatureDetectionResults.eFeatureType.BlockingWall;
                                    if (ShowAllDebug || debugShowBlockerDetection)
                                        DebugManager.DrawArrow(rayCastStart, Vector3.down * 0.5f + rayCastStart, Color.green);
                                }

                            }
                            else if (detectMantle)
                            {
                                // Also reached when vaults are disabled, so a thin blocker is then
                                // reported as a mantle.
                                results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.Mantel;
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Only called while swimming. On a SedimentPuddle hit it replaces all blocker fields with
        /// a mantle onto it.
        /// </summary>
        private void UpdateMantelOnToSedimentPuddle(ref FeatureDetectionResults results)
        {
            if (!detectMantle)
            {
                return;
            }

            float rayOriginY = 2;
            // Maps speed 0 to 1 onto 0.25 to 0.5 m ahead.
            float forwardOffset = Utils.RangeToRange(forwardSpeed,0,1,.25f,.5f);
            Vector3 start = characterRootPosition + new Vector3(0, rayOriginY, 0) + characterDirectionForward * forwardOffset;
            Vector3 direction = Vector3.down;
            // The ray starts 2 above the root and is 4 long, so it reaches 2 below the feet.
            float distance = rayOriginY * 2;

            if (Physics.Raycast(new Ray(start, direction), out RaycastHit hitInfo, distance, mantelBlockerLayerMask.value))
            {
                if(hitInfo.collider?.GetComponentInParent<Brivatia.SedimentPuddle>())
                {
                    results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.Mantel;
                    results.PathAheadBlockerNormal = hitInfo.normal;
                    results.PathAheadBlockerHeight = hitInfo.point.y - characterRootPosition.y;
                    results.PathAheadBlockerDistance = GetDistanceAlongAxis(characterRootPosition, hitInfo.point, characterDirectionForward);

                    // Ensure root has relative height of mantle
                    Vector3 rayCastStart = hitInfo.point;
                    rayCastStart.y = characterRootPosition.y;
                    results.PathAheadBlockerRoot = rayCastStart;
                }                    
            }

            // Draw
            if (HelperEditorSettings.DebugMantellingDebug)
            {
                // On a miss hitInfo is default, with distance 0, so it is drawn as a miss.
                DebugManager.DrawSphereCast(start, direction, 0.1f, distance, Color.cyan, hitInfo.point, hitInfo.distance > 0);
            }
        }

        private void UpdateUnwalkableGroundDetection(ref FeatureDetectionResults results)
        {
            // Half the character height serves both as the origin height and as the cast length.
            // 1.8 gives 0.9.
            float maxAngleFactor = characterHeight * 0.5f;
            // Radius and forward offset grow with speed. At 0.2 the radius is 0.125 and the origin
            // is 0.25 ahead. At 1 they are 0.5 and 2 ahead.
            float sizeAndUpOffset = Utils.RangeToRange(forwardSpeed, 0.2f, 1f, .125f, .5f);
            float rayFactor = Utils.RangeToRange(forwardSpeed, 0.2f, 1f, 2, 4);
            Vector3 rayOrigin = characterRootPosition + characterFacingRotation * new Vector3(0, maxAngleFactor, sizeAndUpOffset*rayFactor);


            if (Physics.SphereCast(rayOrigin, sizeAndUpOffset, Vector3.down, out RaycastHit hit, maxAngleFactor, unwalkableGroundLayerMask))
            {
                if (ShowAllDebug || debugShowBlockerDetection)
                    DebugManager.DrawSphereCast(rayOrigin, Vector3.down, sizeAndUpOffset, maxAngleFactor, Color.cyan, hit.point, hit.distance > 0);

                Vector3 distance = characterRootPosition - hit.point;

                // normal.y above 0.5 means the surface is less steep than 60 degrees. distance.y
                // below 0 means the hit lies above the feet. The reported height is that rise.
                if (hit.normal.y > 0.5f && distance.y < 0)
                {
                    results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.UnwalkableGround;
                    results.PathAheadBlockerNormal = hit.normal;
                    results.PathAheadBlockerDistance = distance.magnitude;
                    results.PathAheadBlockerHeight = -distance.y;
                    results.PathAheadBlockerRoot = hit.point;
                }
            }
        }

        /// <summary>
        /// Skipped entirely when a blocker was found.
        /// </summary>
        private void UpdateLedgeDetection(ref FeatureDetectionResults results, float forwardSpeed)
        {
            // Avoid drop detection for moving mantle, and possibly elsewhere - bool is needed though - view port may change
            if (!reportLedgeDistance)
            {
                return;
            }
            // Adjust how far ahead we sample based on idle/moving speed
            // (Should be based on desired velocity, not actual forward speed)
            CurrentLedgeDetectorLookAhead = Utils.RangeToRange(forwardSpeed, 0, 1, ledgeDetectorLookAheadIdleMoving.x, ledgeDetectorLookAheadIdleMoving.y);

            // Only continue if the ground ahead shows a large height change - to speed result up
            float AMAZING_SANITY_CHECK = 4;
            // Cheap pre-check: 5 downward sphere casts from 4 m up across the look-ahead, each 16
            // deep. It carries on only if a sample misses or consecutive grounds differ by more
            // than 0.5.
            if (!SampleGroundLookingForLargeHeightDelta(characterRootPosition + new Vector3(0, AMAZING_SANITY_CHECK, 0), this.characterDirectionForward, 5, CurrentLedgeDetectorLookAhead, 16.0f, 0.5f))
            {
                return;
            }

            bool hitLedge = false;
            Vector3 ledgePoint = Vector3.zero;
            Vector3 point = Vector3.zero;
            // Halved each pass over two passes. For example, 6 m then 3 m.
            float ledgeDetectorLookAheadBackup = CurrentLedgeDetectorLookAhead;

            // Normal distance detection, via up ray-cast
            // The goal here is to be able to sample at Y + offset, Y + offset cross facing direction to get a rough
            // triangle Which we can maximize the result of, how far ahead and how accurate 
            for (int i = 0; i < 2; i++) 
            {
                // Determine point + fwd against ground/ceils
                Vector3 localForwardSample = new Vector3(
                    0,
                    ledgeDetectorLookAheadOffsetY,
                    ledgeDetectorLookAheadBackup);
                Vector3 worldForwardSample = characterFacingRotation * localForwardSample + characterRootPosition;

                // Ray cast down to ground - any drop here will get covered on the next interation - we want o(log n) complexity for ground detectiom
                // (We still need to scan the entire looking forward rectangle though, which is slow)
                float sheerDropDistance = 0;
                if (Physics.Raycast(worldForwardSample, Vector3.down, out RaycastHit hit, maxSheerDropRayCastDepth, ledgeLayerMask.value))
                {
                    if (ShowAllDebug || debugShowBlockerDetection)
                        DebugManager.DrawArrow(worldForwardSample, hit.point, Color.red);

                    // See a ledge - but how far away is it?
                    hitLedge = true;
                    point = worldForwardSample;
                    ledgePoint = hit.point;

                    // How many meters off the figure (assuming we cancel out forward velocity before going over)
                    sheerDropDistance = point.y - ledgePoint.y;
                    // The sample sits offset Y above the root, so subtracting it gives the drop
                    // below foot level.
                    sheerDropDistance -= ledgeDetectorLookAheadOffsetY; // Remove ledge detector offset so we measure distance from the earth - compensating for its + Y when we raycasted up
                }
                else
                {
                    // No ground within the max depth is reported as a sheer drop at that depth. A
                    // later pass can overwrite it.
                    ledgePoint = worldForwardSample + Vector3.down * maxSheerDropRayCastDepth;
                    Vector3 distance = characterRootPosition - ledgePoint;
                    distance = Quaternion.Inverse(characterFacingRotation) * distance;
                    // Get distance
                    results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.SheerDrop;
                    results.PathAheadBlockerDistance = -distance.z;
                    results.PathAheadBlockerHeight = maxSheerDropRayCastDepth;
                }

                // Gather results so far
                // Up/down slope detection - makes it less reliable to narrow slope and allow ledge detested on it because of
                // the first detection algorithms triangle matching idea
                // To do this, we move slightly forward, so not vertically over it, and cast a sphere out in front of us
                // Nothing is in front of us = slope, or..
                if (hitLedge && sheerDropDistance >= minimumSheerDropToReport)
                {
                    Vector3 sphereCastPosition = ledgePoint;
                    // The sphere is cast back toward the character from 0.15 below foot level, to
                    // find the face of the edge.
                    sphereCastPosition.y = characterRootPosition.y - 0.15f; // Use height about half-way up player
                    if (Physics.SphereCast(sphereCastPosition, MaxVaultThickness, -this.characterDirectionForward, out hit, maxSheerDropRayCastDepth, ledgeLayerMask.value))
                    {
                        if (ShowAllDebug || debugShowBlockerDetection)
                            DebugManager.DrawSphereCast(sphereCastPosition, -characterDirectionForward, MaxVaultThickness, maxSheerDropRayCastDepth, HelperEditorSettings.color_SphereCast, hit.point, true);

                        // A more thorough test here, if theres slope on any length of ledge, with a raycast closer to the player
                        bool inclineAhead = false;
                        // Midpoint between the far ground and the edge face. A high floor here
                        // means the ground rises along a slope rather than at a step.
                        Vector3 offsetLedgePoint = ((hit.point - sphereCastPosition) * 0.5f) + sphereCastPosition;
                        if (Physics.Raycast(offsetLedgePoint, Vector3.down, out RaycastHit hitOffsetLedge, maxSheerDropRayCastDepth, ledgeLayerMask.value))
                        {
                            float fCliffHeight = ledgePoint.y - hitOffsetLedge.point.y;
                            Vector3 playerToLedgeOrigin = ledgePoint - characterRootPosition;
                            Vector3 ledgeToHitPoint = hit.point - sphereCastPosition;


                            // 0=flat, 0.5=45 degree cliff, 1=vertical cliff wall
                            // Distance at 45 degrees = 0.125
                            float percentable = ledgeToHitPoint.magnitude * 0.125f; // have to reduce this when the player height increases (i.e. crawl)

                            // Elevation of the far ground from the root. Only angles under 60
                            // degrees count as an incline.
                            float angle = playerToLedgeOrigin.magnitude > 0 ? Mathf.Asin(Mathf.Abs(playerToLedgeOrigin.y) / playerToLedgeOrigin.magnitude) : 0;

                            if (Mathf.Abs(fCliffHeight) > percentable && Mathf.Rad2Deg * angle < 60)
                                inclineAhead = true;

                            // Doesn't always illustrate well
                            if (ShowAllDebug || debugShowBlockerDetection)
                                DebugManager.DrawArrow(offsetLedgePoint, hitOffsetLedge.point, inclineAhead ? Color.yellow : Color.red);
                        }

                        if (inclineAhead)
                        {
                            results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.SlopeAhead;
                        }
                        else
                        {
                            Vector3 distance = characterRootPosition - hit.point;
                            distance = Quaternion.Inverse(characterFacingRotation) * distance;
                            // Get distance
                            results.PathAheadBlockerType = FeatureDetectionResults.eFeatureType.SheerDrop;
                            // Distance is the forward component from the root to the edge face.
                            results.PathAheadBlockerDistance = -distance.z;
                            results.PathAheadBlockerHeight = sheerDropDistance;
                        }
                    }

                    break;
                }

                ledgeDetectorLookAheadBackup *= 0.5f;
            }
        }

        private bool IsOurRouteClear(Vector3 start, Vector3 direction)
        {
            Vector3 blockerRaycastOffset = characterFacingRotation * blockerRaycast;
            Vector3 worldBlockerRaycastOffset = blockerRaycastOffset;
   

            if (Physics.SphereCast(worldBlockerRaycastOffset, blockerSphereRadius, direction, out var hitInfo, blockerRaycastDistance, ledgeLayerMask.value))
            {
                if (ShowAllDebug || debugShowBlockerDetection)
                {
                    DebugManager.DrawSphereCast(worldBlockerRaycastOffset, direction, this.blockerSphereRadius, this.blockerRaycastDistance, HelperEditorSettings.color_SphereCast, hitInfo.point, showHit: true);
                }
    
                // Hit
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Samples are spread evenly: i * maxDistanceForward / (samples - 1), so samples must be at
        /// least 2. Returns true on any miss, or on a height step above maxAllowedDepth between
        /// consecutive hits.
        /// </summary>
        private bool SampleGroundLookingForLargeHeightDelta(Vector3 start, Vector3 forward, int samples = 5, float maxDistanceForward = 5, float sampleDepth = 5, float maxAllowedDepth = 1)
        {
            const float sphereCastDistance = 0.1f;
            Vector3 previousHitPosition = Vector3.zero;
            bool firstHit = false;
            for (int i = 0; i < samples; i++)
            {
                Vector3 worldBlockerRaycastOffset = start;
                worldBlockerRaycastOffset += i * forward * maxDistanceForward / (samples - 1);

                bool hit = Physics.SphereCast(worldBlockerRaycastOffset, sphereCastDistance, Vector3.down, out var hitInfo, sampleDepth, ledgeLayerMask.value);
                if (ShowAllDebug || debugShowBlockerDetection)
                {
                    DebugManager.DrawSphereCast(worldBlockerRaycastOffset, Vector3.down, this.blockerSphereRadius, sampleDepth, HelperEditorSettings.color_SphereCast, hitInfo.point, hit);
                }

                if (hit)
                {
                    if(firstHit)
                    {
                        if (Mathf.Abs((hitInfo.point - previousHitPosition).y) > maxAllowedDepth)
                        {
                            return true;
                        }
                    }

                    firstHit = true;
                    previousHitPosition = hitInfo.point;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Per hand value: -1 none, 0 forward, 2 diagonal, 1 side. Pending root-motion yaw clears
        /// both hands.
        /// </summary>
        private void UpdateSideObstacleDetection(ref FeatureDetectionResults results)
        {
            if (!this.sideObstacle.enabled || this.isPendingRootMotionYaw)
            {
                results.CurrentSideObstacle[0] = -1f;
                results.CurrentSideObstacle[1] = -1f;
                return;
            }

            for (int hand = 0; hand < 2; hand++)
            {
                results.CurrentSideObstacle[hand] = -1;

                Vector3 offset;
                Vector3 start;
                // Hand 0 is left, and its X offsets are mirrored.
                bool isLeftHand = hand == 0;
                bool isHandMatched = false;

                #region Forward
                Vector3 forward = characterDirectionForward;
                offset = new Vector3(isLeftHand ? -sideObstacle.rayCastOffsetRightX : sideObstacle.rayCastOffsetRightX, sideObstacle.rayCastOffsetY, sideObstacle.rayCastOffsetZ);
                start = CharacterTransformPoint(offset);

                bool hit = Physics.SphereCast(start, this.sideObstacle.forwardCastCollisionSphereRadius, forward, out var hitInfo, this.sideObstacle.rayCastLength, this.sideObstacle.layerMask.value);
                if (ShowAllDebug || debugShowSideObstacleDetection)
                {
                    DebugManager.DrawSphereCast(start, forward, this.sideObstacle.forwardCastCollisionSphereRadius, this.sideObstacle.rayCastLength, HelperEditorSettings.color_SphereCast, hitInfo.point, hit);
                }
                if (hit)
                {
                    bool isTouchAllowed = IsTouchAllowed(hitInfo.collider);
                    // Only hits between 0.02 and 0.3 away are accepted.
                    if (isTouchAllowed && hitInfo.distance > 0.02f && hitInfo.distance < 0.3f)
                    {
                        isHandMatched = true;
                        results.CurrentSideObstacle[hand] = 0f;
                        results.SideObstacleHitPoint[hand] = hitInfo.point;
                        results.SideObstacleHitNormal[hand] = hitInfo.normal;
                    }
                }
                #endregion

                #region Diagnoal 

                // Tried only when the forward cast found nothing usable. It uses the same start
                // with the down-tilted direction.
                if (!isHandMatched)
                {
                    hit = Physics.SphereCast(start, this.sideObstacle.forwardCastCollisionSphereRadius, this.characterDirectionDiagonal, out hitInfo, this.sideObstacle.diagnalCastOffsetDistance, this.sideObstacle.layerMask.value);
                    if (ShowAllDebug || debugShowSideObstacleDetection)
                    {
                        DebugManager.DrawSphereCast(start, this.characterDirectionDiagonal, this.sideObstacle.forwardCastCollisionSphereRadius, this.sideObstacle.diagnalCastOffsetDistance, HelperEditorSettings.color_SphereCast, hitInfo.point, hit);
                    }
                    if (hit)
                    {
                        bool isTouchAllowed = IsTouchAllowed(hitInfo.collider);
                        if (isTouchAllowed && hitInfo.distance > 0.1f && hitInfo.distance < this.sideObstacle.diagnalCastOffsetDistance)
                        {
                            isHandMatched = true;
                            results.CurrentSideObstacle[hand] = 2f;
                            results.SideObstacleHitPoint[hand] = hitInfo.point;
                            results.SideObstacleHitNormal[hand] = hitInfo.normal;
                        }
                    }
                }
                #endregion

                #region Side
                if (!isHandMatched)
                {
                    // The side cast goes straight out from each side of the character.
                    forward = isLeftHand ? -characterDirectionRight : characterDirectionRight;
                    offset = this.sideObstacle.sideCastOffset;
                    if (isLeftHand)
                    {
                        offset.x = -offset.x;
                    }

                    start = CharacterTransformPoint(offset);

                    if (ShowAllDebug || debugShowSideObstacleDetection)
                    {
                        // Always draw this one, its useful to see the bounds
                        DebugManager.DrawSphereCast(start, forward, this.sideObstacle.sideCastCollisionSphereRadius, this.sideObstacle.sideCastDistance, HelperEditorSettings.color_SphereCast, hitInfo.point, true);
                    }

                    hit = Physics.SphereCast(start, this.sideObstacle.sideCastCollisionSphereRadius, forward, out hitInfo, this.sideObstacle.sideCastDistance, this.sideObstacle.layerMask.value);
                    if (hit)
                    {
                        bool isTouchAllowed = IsTouchAllowed(hitInfo.collider);

                        if (isTouchAllowed && hitInfo.distance > 0.1f && hitInfo.distance < 0.3f)
                        {
                            isHandMatched = true;
                            results.CurrentSideObstacle[hand] = 1f;
                            results.SideObstacleHitPoint[hand] = hitInfo.point;
                            results.SideObstacleHitNormal[hand] = hitInfo.normal;
                        }
                    }

                }
                #endregion
            }
        }

        /// <summary>
        /// Colliders marked PlayerObstacleForceUntouchable are excluded. So are those whose own
        /// renderer is not visible. Objects with no renderer are allowed.
        /// </summary>
        private bool IsTouchAllowed(Collider collider)
        {
            return collider.gameObject.GetComponent<PlayerObstacleForceUntouchable>() == null 
                && (collider.gameObject.GetComponent<Renderer>() == null || 
                collider.gameObject.GetComponent<Renderer>().isVisible);
        }

        /// <summary>
        /// Total sizes the per-hand arrays.
        /// </summary>
        public enum eHand
        {
            Left,
            Right,
            Total
        }

    }

}
