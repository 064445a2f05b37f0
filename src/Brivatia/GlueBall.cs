/*
 * Moves a ball-shaped walker over collider surfaces by sampling a ring of small "feet" placed
 * around its centre. The foot directions come from a geosphere built in OnReset, or from a circle
 * if the geosphere is not ready. Each frame OnUpdate steers toward an optional target and yaws
 * about the averaged contact normal. It then steps forward and runs UpdateCollisions before each
 * use of the contact state. A short correction loop pushes the body out of, or back toward, the
 * surface, and KeepUprightOnSurface turns the orientation to match the new normal. A separately
 * smoothed orientation drives an optional visual.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public class GlueBall : CameraHook
    {
        /// <summary>
        /// When set, steering follows debugTarget each frame, and with no debugTarget the target
        /// step is skipped while speeds keep their last values.
        /// </summary>
        public bool debugControlOnly = false;
        public GameObject debugTarget = null;
        // Put us somewhere else (useful if this script is for the sole of a foot!
        public Transform OptionalCentre = null;

        /// <summary>
        /// Overwritten by UpdateWhereToGo whenever steering runs, so inspector edits only last
        /// while steering is skipped.
        /// </summary>
        [Range(0f, 10f)]
        public float currentSpeed = 0f;
        [Range(-720f, 720f)]
        public float currentYawSpeed = 0f;

        /// <summary>
        /// Layers tested by every foot, inner-sphere and outer-sphere overlap check in
        /// UpdateCollisions.
        /// </summary>
        public LayerMask collisionMask;
        public LayerMask walkCollisionMask;

        // Utility to be useful
        [Header("Show what we think the surface should look like")]
        public GameObject alignedToSurface = null;

        /// <summary>
        /// Posed from the smoothed orientation and normal at the end of OnUpdate, and so lags
        /// behind alignedToSurface.
        /// </summary>
        public GameObject smoothAlignedToSurface = null;

        #region Foot Collisions
        /// <summary>
        /// One flag per foot from the latest UpdateCollisions, reallocated at FootTotal length on
        /// each call.
        /// </summary>
        private bool[] activeFootCollisions;
        /// <summary>
        /// Last foot pattern that had at least one contact; it is kept while every foot is clear,
        /// so the walker still has a surface normal while briefly airborne.
        /// </summary>
        private bool[] historicFootCollisions;

        /// <summary>
        /// Overlap results for the body sphere (radius) and the larger band sphere
        /// (collisionRadius); the correction loop keeps the centre in the band where only the outer
        /// one touches.
        /// </summary>
        private bool InnerIsColliding;
        private bool OuterIsColliding;
        #endregion

        // the direction of this object
        public Vector3 CurrentForward
        {
            get
            {
                return currentOrientation * Vector3.forward;
            }
        }

        /// <summary>
        /// Fixed world axes, not rotated by currentOrientation; they serve as the circle-drawing
        /// axes and as the fallback foot ring axis.
        /// </summary>
        public Vector3 Forward
        {
            get
            {
                return Vector3.forward;
            }
        }

        public Vector3 Right
        {
            get
            {
                return Vector3.right;
            }
        }

        public Vector3 Up
        {
            get
            {
                return Vector3.up;
            }
        }

        /// <summary>
        /// Velocity state that Vector3.SmoothDamp carries from frame to frame for the smoothed
        /// normal; it must persist between calls.
        /// </summary>
        private Vector3 smoothedOrientationNormalVelocity = Vector3.zero;

        /// <summary>
        /// Steering remaps: a heading error of 0 to 90 degrees maps to 0 to 360 degrees per second
        /// of yaw, and a distance of 0 to 4 maps to 0 to 1 before the ×8 scale in UpdateWhereToGo.
        /// </summary>
        private Vector2 _turnRange = new Vector2(0f, 90f);
        private Vector2 _turnRangeRates = new Vector2(0f, 360f);
        private Vector2 _speedRange = new Vector2(0f, 4f);
        private Vector2 _speedRangeRates = new Vector2(0f, 1f);

        #region DebugMaterials,Meshes and SceneObjects
        bool debugRenderMeshesForHeadAndSegments = false;
        #endregion

        #region Geosphere
        /// <summary>
        /// Feet sit at radius + footRadius from the centre, so with the defaults each foot sphere
        /// spans 0.5 to 0.7 out, and the 0.55 outer band ends inside that reach.
        /// </summary>
        public float radius = 0.5f;
        public float collisionRadius = 0.55f;
        public float footRadius = 0.1f;
        public int subdivisions = 2;
        /// <summary>
        /// Replaced by the geosphere vertex count in OnReset and DrawDebug; the collision arrays
        /// and foot loops are sized from it.
        /// </summary>
        public int FootTotal = 12;

        /// <summary>
        /// Shared overlap buffer; only the hit count is read, so more than 8 overlaps still only
        /// mean "colliding".
        /// </summary>
        private Collider[] colliderResults = new Collider[8];

        private Geosphere geosphere = new Geosphere();
        #endregion

        /// <summary>
        /// Raw heading used for movement; its up axis follows currentOrientationNormal, which
        /// KeepUprightOnSurface keeps in step.
        /// </summary>
        private Quaternion currentOrientation = Quaternion.identity;
        private Vector3 currentOrientationNormal = Vector3.up;
        /// <summary>
        /// Used twice: as degrees per second for RotateTowards and as the SmoothDamp maximum speed.
        /// </summary>
        private float DirectionChangeSpeed = 180;


        /// <summary>
        /// Visual-only copy that eases toward currentOrientation and currentOrientationNormal, so
        /// surface changes do not snap the display.
        /// </summary>
        private Quaternion smoothedOrientation = Quaternion.identity;
        private Vector3 smoothedOrientationNormal = Vector3.up;

        // Use this for initialization
        void Start()
        {
            // Start delegates to OnReset so the same seeding can be run again later.
            OnReset();
        }

        /// <summary>
        /// Reports the debug-render toggle that OnUpdate flips with debugToggleOnKey.
        /// </summary>
        public override bool CameraHookWanted
        {
            get
            {
                return debugRenderMeshesForHeadAndSegments;
            }
        }

        // for some kind of circle this to which a vector position orgin would return an aligned point to the inner 2x2's direction
        private Vector3 FootDirection(int index, float scale = 1.0f)
        {
            // With a built geosphere the foot direction is vertex index scaled. Otherwise it is a
            // circle about the x axis; for example, with FootTotal 12, index 3 turns (0, scale, 0)
            // by 90 degrees to (0, 0, scale).
            if (geosphere.IsReady)
            {
                Vector3 dir = geosphere.GetVertex(index);
                return dir * scale;
            }
            else
            {
                return Quaternion.AngleAxis((360.0f * index) / FootTotal, Right) * new Vector3(0, scale, 0);
            }
        }

        /// <summary>
        /// Offset from Centre to a foot's middle, so foot spheres touch the surface just outside
        /// the body radius.
        /// </summary>
        private Vector3 LocalFootOffset(int index)
        {
            return FootDirection(index, footRadius + radius);
        }

        private void CopyCollisions()
        {
            // A new array is allocated, so a FootTotal change between calls cannot leave a
            // stale-length history.
            historicFootCollisions = new bool[FootTotal];
            for (int i = 0; i < FootTotal; i++)
            {
                historicFootCollisions[i] = activeFootCollisions[i];
            }
        }

        private void UpdateCollisions()
        {
            int numHits = 0;

            // Recomputed from scratch on each call; any position change must be followed by this
            // before the flags are read again, as OnUpdate does after each move.
            activeFootCollisions = new bool[FootTotal];
            int totalActiveFootCollisions = 0;

            Vector3 localCentre = Centre;
            for (int i = 0; i < FootTotal; i++)
            {
                numHits = Physics.OverlapSphereNonAlloc(LocalFootOffset(i) + localCentre, footRadius, colliderResults, collisionMask.value);
                bool isColliding = numHits > 0;
                if (isColliding)
                {
                    totalActiveFootCollisions += 1;
                }
                activeFootCollisions[i] = isColliding;
            }

            // History only changes when something is touched, preserving the last contact pattern
            // through gaps.
            if (totalActiveFootCollisions > 0)
            {
                CopyCollisions();
            }

            // Both spheres are centred on Centre, so with OptionalCentre set the tests follow that
            // transform rather than this object.
            numHits = Physics.OverlapSphereNonAlloc(Centre, radius, colliderResults, collisionMask.value);
            InnerIsColliding = numHits > 0;

            numHits = Physics.OverlapSphereNonAlloc(Centre, collisionRadius, colliderResults, collisionMask.value);
            OuterIsColliding = numHits > 0;
        }

        /// <summary>
        /// Sums the negated direction of each touching foot, giving a vector pointing away from the
        /// contacts, and averages it. For example, feet along (0,-1,0) and (0,0,-1) give (0,1,1)/2
        /// = (0,0.5,0.5), length about 0.71; the result is not rescaled to unit length. It returns
        /// false for null or all-clear input.
        /// </summary>
        private bool GetBestFootNormal(bool[] footCollisions, out Vector3 mergedNormal)
        {
            int total = 0;

            mergedNormal = Vector3.zero;

            if (footCollisions != null)
            {
                for (int i = 0; i < footCollisions.Length; ++i)
                {
                    if (footCollisions[i])
                    {
                        mergedNormal = mergedNormal + -FootDirection(i, 1f);
                        total++;
                    }
                }

                // A single contact is already the plain negated direction, so it is only divided
                // when two or more feet count.
                if (total > 1)
                {
                    mergedNormal = mergedNormal / total;
                }
            }

            return total > 0;
        }


        void OnDrawGizmosSelected()
        {
            DrawDebug();
        }

        // this is our debug draw method
        private void DrawDebug()
        {
            Vector3 localCentre = Centre; // WE wouldn't need to replicate collision if we just moved the parent to wherever the centre should be then calculate from there
            Vector3 right = Right;
            Vector3 forward = Forward;

            // Gizmo drawing can run before Start in the editor, so the geosphere and collision
            // arrays are built here on demand.
            if (!geosphere.IsReady)
            {
                geosphere.Build(1.0f, subdivisions);
                UpdateCollisions();
            }

            if (geosphere.IsReady)
            {
                var geoVertices = geosphere.GetVertices();
                // Kept in step with the geosphere so the foot loop below cannot index past
                // activeFootCollisions.
                FootTotal = geoVertices.Count;
                for (int i = 0; i < geoVertices.Count; ++i)
                {
                }
            }

            DebugManager.DrawCircle(right, localCentre, radius, 16, InnerIsColliding ? Color.red : Color.green, 0, true, false);
            DebugManager.DrawCircle(right, localCentre, collisionRadius, 16, OuterIsColliding ? Color.red : Color.blue, 0, true, false);

            // Collision state is recomputed so the gizmos show the current frame's overlaps; this
            // also refreshes the history that OnUpdate reads.
            UpdateCollisions();

            // Show our feet and which feet are colliding
            for (int i = 0; i < FootTotal; i++)
            {
                Vector3 footOffset = LocalFootOffset(i);
                Color circleColour = Color.blue;
                if (activeFootCollisions[i])
                {
                    circleColour = Color.red;
                }
                DebugManager.DrawCircle(right, localCentre + footOffset, footRadius, 14, circleColour, 0, true, false);
                DebugManager.DrawCircle(forward, localCentre + footOffset, footRadius, 14, circleColour, 0, true, false);

                // lets show where our history old foot collisions were
                if (historicFootCollisions != null && historicFootCollisions.Length > i && historicFootCollisions[i])
                {
                    DebugManager.DrawCircle(right, localCentre + footOffset, footRadius * 0.5f, 5, Color.red, 0, true, false);
                }
            }

            // merged all the historic foot collisions in to a single merged normal
            Vector3 historicMergedNormal;
            // Arrows only appear once some foot has ever touched, because the history stays null
            // until then.
            if (GetBestFootNormal(historicFootCollisions, out historicMergedNormal))
            {
                DebugManager.DrawArrow(Centre, historicMergedNormal + Centre, Color.red, 0, true, false);

                // show the direction we are travelling
                DebugManager.DrawArrow(Centre, CurrentForward + Centre, Color.green, 0, true, false);
            }
        }

        public void OnReset()
        {
            // Orientation and normal are seeded from the tracked transform, and the smoothed
            // copies are reset to match so no easing happens on the first frame.
            currentOrientation = OurPositionTracker.rotation;
            currentOrientationNormal = OurPositionTracker.up;
            smoothedOrientation = currentOrientation;
            smoothedOrientationNormal = currentOrientationNormal;

            // The geosphere must be built and FootTotal set before UpdateCollisions, because the
            // arrays and foot directions depend on both.
            geosphere.Build(1.0f, subdivisions);
            var geoVertices = geosphere.GetVertices();
            FootTotal = geoVertices.Count;
            UpdateCollisions();
        }

        private bool hasTargetPosition = false;
        private Vector3 internalTargetPosition;

        private bool extraTargetSet = false;
        private Vector3 extraTargetOffset = Vector3.zero;

        private bool weHaveReachedTargetPosition = false;
        private Vector3 reachedTargetPosition = Vector3.zero;

        public KeyCode debugToggleOnKey = KeyCode.T;

        // Update is called once per frame
        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            if (debugToggleOnKey != KeyCode.None && Input.GetKeyDown(debugToggleOnKey))
            {
                debugRenderMeshesForHeadAndSegments = !debugRenderMeshesForHeadAndSegments;
            }

            // dont move if no time has passed!
            if (elapsed == 0f)
                return;

            // Taken before UpdateWhereToGo rewrites currentSpeed, so each correction step uses the
            // speed from before this frame's steering; for example 2 × 0.02 s gives 0.04 per step.
            float dist = currentSpeed * elapsed;

            Vector3 overallFootNormal;
            // Nothing moves until a foot has touched at least once, since there is no normal to
            // turn or correct against.
            bool foundOverallNormal = GetBestFootNormal(historicFootCollisions, out overallFootNormal);
            if ( !foundOverallNormal )
            {
                return;
            }

            bool process = true;
            // Without a debugTarget only the target step is skipped; movement below still uses
            // whatever speeds were last set.
            if(debugControlOnly)
            {
                if(!debugTarget)
                {
                    process = false;
                }
                else
                {
                    SetTargetPosition(debugTarget.transform.position);
                }
            }
            if ( process )
            {
                
                bool hasReachedTarget;
                UpdateWhereToGo(elapsed, out hasReachedTarget);
                // The reached position is latched once, so HasReachedTarget stays true until a
                // different target is set.
                if(hasReachedTarget && !weHaveReachedTargetPosition)
                {
                    weHaveReachedTargetPosition = true;
                    reachedTargetPosition = internalTargetPosition;
                }
            }

            // Yaw turns about the contact normal, keeping the turn tangent to the surface, at
            // currentYawSpeed degrees per second.
            if (!(currentYawSpeed == 0.0f) && foundOverallNormal )
            {
                Quaternion rotYaw = Quaternion.AngleAxis(elapsed * currentYawSpeed, overallFootNormal);
                currentOrientation = rotYaw * currentOrientation;

                // Before move we want to test if we need to snap towards the contour of the ground
                KeepUprightOnSurface();
            }

            // When using this usually allow for the slerping of movements towards / away from where head is facing ( change mentioned elsewhere to this forward!)
            Vector3 currentForward = CurrentForward;
            // The forward step uses the speed just set by steering, unlike dist.
            Vector3 newPosition = OurPositionTracker.position + currentForward * currentSpeed * elapsed;
            OurPositionTracker.position = newPosition;

            UpdateCollisions();

            // Correct for ground collisions, do this by correcting for surface contours and for digging in
            bool correcting = true;
            int maxCorrections = 4;

            // Runs up to 4 passes: push outward along the normal while the body sphere overlaps,
            // push inward while even the outer band is clear, and stop once only the band touches
            // or no normal exists.
            while (correcting == true)
            {
                foundOverallNormal = GetBestFootNormal(historicFootCollisions, out overallFootNormal);
                bool haveCorrection = false;
                Vector3 correction = Vector3.zero;

                if (foundOverallNormal)
                {
                    // Inner contact takes priority, so a body that is dug in is always lifted
                    // before any pull toward the surface is tried.
                    if(InnerIsColliding)
                    {
                        haveCorrection = true;
                        correction = overallFootNormal;
                    }
                    else if( OuterIsColliding == false)
                    {
                        haveCorrection = true;
                        correction = -overallFootNormal;
                    }

                    if (haveCorrection)
                    {

                        OurPositionTracker.position += correction * dist;
                        UpdateCollisions();
                    }
                }

                maxCorrections--;
                // The cap bounds the work per frame; on a steep or noisy surface the body may end
                // a frame still slightly in or off the ground.
                if (maxCorrections <= 0 || haveCorrection == false)
                {
                    correcting = false;
                }
            }

            KeepUprightOnSurface();

            // We want an even animated result so slerp the smoothed rotations
            float slerpAmountOrientation = elapsed * DirectionChangeSpeed;

            // Directly Smooth out the movement's forward component


            smoothedOrientation = Quaternion.RotateTowards(smoothedOrientation, currentOrientation, slerpAmountOrientation);

            // Smooth out the "normal" movement
            Vector3 currentMovementNormal = Vector3.SmoothDamp(smoothedOrientationNormal, currentOrientationNormal, ref smoothedOrientationNormalVelocity, 1f, DirectionChangeSpeed);

            // If the normal has changed then smooth out everything in line with this direction change
            if (smoothedOrientationNormal != currentMovementNormal)
            {
                // The smoothed heading is carried through the same rotation as its normal, so it
                // stays perpendicular to the eased up direction.
                Quaternion normalChangeDirection = Quaternion.FromToRotation(smoothedOrientationNormal, currentMovementNormal);
                smoothedOrientation = normalChangeDirection * smoothedOrientation;
                smoothedOrientationNormal = currentMovementNormal;
            }

            // The visual uses the smoothed normal as its up vector, so it tilts gradually while
            // the collision orientation has already snapped.
            if (smoothAlignedToSurface)
            {
                smoothAlignedToSurface.transform.rotation = Quaternion.LookRotation(smoothedOrientation * Vector3.forward, smoothedOrientationNormal);
            }

            // With no target the arrow is skipped; MyTargetPosition would otherwise fall back to
            // transform.position.
            if (hasTargetPosition)
            {
                DebugManager.DrawArrow(Centre, MyTargetPosition, Color.green, 0, true, false);
            }
        }

        Quaternion RotationToNormal( Vector3 normal)
        {
            return Quaternion.FromToRotation(Vector3.up, normal);
        }

        void KeepUprightOnSurface()
        {
            Vector3 overallNormal;
            bool foundOverallNormal = GetBestFootNormal(historicFootCollisions, out overallNormal);
            if (!foundOverallNormal)
            {
                return;
            }

            // The minimal rotation between the old and new normals is applied to the heading, so
            // forward stays as close as possible to its previous direction.
            if (currentOrientationNormal != overallNormal)
            {
                Quaternion rotation = Quaternion.FromToRotation(currentOrientationNormal, overallNormal);
                currentOrientation = rotation * currentOrientation;
                currentOrientationNormal = overallNormal;
            }

            if (alignedToSurface)
            {
                alignedToSurface.transform.rotation = Quaternion.LookRotation(currentOrientation * Vector3.forward, overallNormal);
            }
        }

        /// <summary>
        /// Falls back to transform.position rather than Centre, which differs when OptionalCentre
        /// is set.
        /// </summary>
        public Vector3 MyTargetPosition
        {
            get
            {
                if(hasTargetPosition == true)
                {
                    return internalTargetPosition;
                }
                else
                {
                    return transform.position;
                }
            }
        }

        public void SetTargetPosition(Vector3 position)
        {
            // extraTargetSet is only cleared for a new or changed target; repeating the same
            // position each frame, as debug control does, leaves it alone.
            if(hasTargetPosition == false || internalTargetPosition != position)
            {
                extraTargetSet = false;
            }
            hasTargetPosition = true;
            internalTargetPosition = position;

            // A different position clears the reached latch; re-sending the reached position keeps
            // it.
            if( weHaveReachedTargetPosition && internalTargetPosition != reachedTargetPosition)
            {
                weHaveReachedTargetPosition = false;
            }
        }

        public void ClearTargetPosition()
        {
            hasTargetPosition = false;
        }

        public bool HasReachedTarget
        {
            get
            {
                // Both parts are needed, so a stale latch from an older target never reads as
                // reached after the target moves.
                return weHaveReachedTargetPosition && internalTargetPosition == reachedTargetPosition;
            }
        }

        /// <summary>
        /// Reports the raw, not smoothed, orientation with Centre, and draws a marker at that point
        /// on each call.
        /// </summary>
        public void CalcEntityPositionRotation(out Vector3 position, out Quaternion rotation)
        {
            rotation = currentOrientation;
            position = Centre;
            DebugManager.DrawStar(Vector3.up, position, 0.1f, 0.05f, 10, Color.yellow, 0, true);
        }


        // Have this defined to something else if we want the origin of this object to be something else than the geosphere
        public Vector3 Centre
        {
            get
            {
                // Unity's object truth test treats a missing or destroyed OptionalCentre as
                // absent, falling back to this transform.
                if( OptionalCentre)
                {
                    return OptionalCentre.position;
                }
                else
                {
                    return transform.position;
                }
            }
        }

        public Transform OurPositionTracker
        {
            get
            {
                // Movement and corrections write to this transform, so with OptionalCentre set the
                // helper moves and this object stays put.
                if( OptionalCentre)
                {
                    return OptionalCentre;
                }
                else
                {
                    return transform;
                }
            }
        }

        void UpdateWhereToGo( float elapsed, out bool hasReachedTarget)
        {
            // look at spot!
            Vector3 target = Vector3.zero;
            float distanceToTarget = 0f;

            hasReachedTarget = false;
            if ( hasTargetPosition )
            {

                target = MyTargetPosition - Centre;
                distanceToTarget = target.magnitude;
                // Arrival is a fixed 1 unit radius; arriving drops the target, which then zeroes
                // both speeds below.
                hasReachedTarget = distanceToTarget < 1f;
                if ( hasReachedTarget )
                {
                    hasTargetPosition = false;
                }
            }
            // No target means both speeds are zeroed, so a stopped walker neither moves nor turns.
            if ( hasTargetPosition == false )
            {
                currentSpeed = 0f;
                currentYawSpeed = 0f;
                return;
            }

            // work out what yaw (turning force we need!)
            Vector3 inverseDirection = Quaternion.Inverse(currentOrientation)*target;

            // The target is expressed in the walker's frame and flattened onto its local ground
            // plane; a target straight along local up flattens to zero and yields a zero angle.
            Vector3 planarCheck = inverseDirection;
            planarCheck.y = 0f;

            planarCheck = planarCheck.normalized;
            // A signed yaw about local up; its sign picks the turn direction, while the magnitude
            // alone goes through the remap.
            float neededYaw = Vector3.SignedAngle( Vector3.forward, planarCheck, Vector3.up);

            float remap = 0f;
            remap = Utils.RangeToRange(Mathf.Abs(neededYaw), _turnRange.x, _turnRange.y, _turnRangeRates.x, _turnRangeRates.y);

            currentYawSpeed = neededYaw < 0.0f ? -remap : remap;

            // calc speed
            float moveSpeed = 0f;
            moveSpeed = Utils.RangeToRange(distanceToTarget, _speedRange.x, _speedRange.y, _speedRangeRates.x, _speedRangeRates.y);

            // The remapped value is multiplied by 8, so a remapped 0.5 becomes a speed of 4.
            moveSpeed = moveSpeed * 8f;
            currentSpeed = moveSpeed;
        }

        protected override void OnCameraPreRender(UnityEngine.Rendering.ScriptableRenderContext context, Camera camera)
        {
            // We want to render something over us in the bake render only
            if (camera && gameObject)
            {
                if (debugRenderMeshesForHeadAndSegments )
                {
                    Mesh mesh;
                    Material material;
                    Mesh headMesh;
                    Material headMaterial;

                    if ( SomervilleGameSettings.GetSurfaceSnakerDetails(out mesh, out material, out headMesh, out headMaterial))
                    {

                        // The mesh is scaled to the body diameter, for example 1.0 for radius 0.5,
                        // and posed at Centre with the raw orientation.
                        Vector3 scale = new Vector3(radius, radius, radius) * 2.0f;
                        Quaternion rotation = currentOrientation;

                        Mesh ourMesh = mesh;
                        Material ourMaterial = material;
                        if (ourMesh)
                        {
                            // The actual matrix used to draw the mesh!
                            Matrix4x4 matrix = Matrix4x4.TRS(Centre, rotation, scale);
                            // Passing the camera limits this draw to the camera being prepared,
                            // and it is issued only when the debug toggle is on.
                            Graphics.DrawMesh(ourMesh, matrix, ourMaterial, gameObject.layer, camera);
                        }
                    }


                }
            }
        }
    }
}
