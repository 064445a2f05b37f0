/*
 * Turns one waypoint of a path into target data for each member of a WayPointGroup.
 * WayPointGroupTimeline calls CalcData for each member at each waypoint. CalcData places the
 * member's local offset relative to this transform. It then casts a ray toward the surface
 * direction and, on a hit against the owner's walkable layer, snaps the point onto that surface.
 * The surface direction comes from surfaceEditPosition and is cached in local space, and
 * DoUpdateAfterEdit refreshes it after edits. WayPointData.Lerp blends two results so
 * WayPointGroup can place members between waypoints.
 */
using UnityEngine;

namespace brivatia
{
    public class GroupWayPoint : EditorOnlyVisualisationInstance
    {
        [Header("Change speed when we get here?")] 
        public float speedScale = 1f;

        /// <summary>
        /// Offset from this transform, in its local space, toward where the surface is searched
        /// for. Its direction sets the ray direction and its length sets the ray length (see
        /// DoUpdateAfterEdit).
        /// </summary>
        public Vector3 surfaceEditPosition = new Vector3(0f, -2f, 0f);

        /// <summary>
        /// Ray length for the surface search in CalcData. DoUpdateAfterEdit overwrites it with the
        /// length of surfaceEditPosition, so the default offset gives 2.
        /// </summary>
        public float debugConeDistance = 4f;
        [Range(-2, 2)]
        public float keepDistanceFromSurface;
        
        public class WayPointData
        {
            public Vector3 centre;
            public Quaternion rotation;
            public bool hitSurface;
            public Vector3 surfaceNormal;
            public Vector3 surface;
            public float speedScale;

            /// <summary>
            /// Builds a new WayPointData, with centre, surface and normal blended by Vector3.Lerp
            /// and rotation by Quaternion.Lerp. For centres (0,0,0) and (4,0,0) at t = 0.5, the
            /// centre is (2,0,0).
            /// </summary>
            public static WayPointData Lerp(WayPointData wp0, WayPointData wp1, float t)
            {
                var ds = new WayPointData();
                ds.centre = Vector3.Lerp(wp0.centre, wp1.centre, t);   
                ds.rotation = Quaternion.Lerp(wp0.rotation, wp1.rotation, t);
                ds.surfaceNormal = Vector3.Lerp(wp0.surfaceNormal, wp1.surfaceNormal, t);
                ds.surface = Vector3.Lerp(wp0.surface, wp1.surface, t);
                ds.speedScale = Utils.RangeToRange(t, 0f, 1f, wp0.speedScale, wp1.speedScale);
                
                return ds;
            }
        }


        /// <summary>
        /// Rotating surfaceEditPosition into world space and back cancels out, so the cached value
        /// is just surfaceEditPosition normalised in local space: the default (0,-2,0) becomes
        /// (0,-1,0).
        /// </summary>
        private void CalcLocalSurface()
        {
            var worldSurface = transform.rotation * surfaceEditPosition + transform.position;
            var worldLocal = worldSurface - transform.position;
            cachedSurfaceDirection = (Quaternion.Inverse(transform.rotation) * worldLocal).normalized;
            cacheReady = true;
        }

        public Vector3 SurfaceWorldDirection
        {
            get
            {
                // The cache is filled once and never marked stale, so a later change to
                // surfaceEditPosition only takes effect after DoUpdateAfterEdit runs.
                if (!cacheReady)
                    CalcLocalSurface();

                // Rotating the cached local direction on every read keeps the result correct after
                // the waypoint is rotated.
                return transform.rotation * cachedSurfaceDirection;
            }
        }
        private void OnValidate()
        {
            if (UnityUtils.CanValidateObjectNow(gameObject))
            {
                DoUpdateAfterEdit();
            }
        }

        public void DoUpdateAfterEdit()
        {
            CalcLocalSurface();
            var worldSurface = transform.rotation * surfaceEditPosition + transform.position;
            // A rotation keeps length, so this is simply the magnitude of surfaceEditPosition.
            debugConeDistance = (worldSurface - transform.position).magnitude;
        }

        private bool cacheReady;

        private Vector3 cachedSurfaceDirection;
        private WayPointGroupTimeline owner;
        
        public Vector3 RoughCentre
        {
            get { return transform.position; }
        }

        public WayPointGroupTimeline Owner
        {
            get
            {
                // Looked up lazily from the direct parent, so a waypoint must sit directly under
                // its WayPointGroupTimeline. While no component is found, the lookup repeats on
                // each access.
                if (owner == null)
                {
                    owner = transform.parent.GetComponent<WayPointGroupTimeline>();
                }

                return owner;
            }
        }
        

        public WayPointData CalcData(WayPointGroup group, int memberIndex)
        {
            var ds = new WayPointData();
            
            // These defaults describe the waypoint itself: centre at its position, surface at that
            // same position and an upward normal. They are kept when there is no owner or the
            // member index is out of range.
            var localCentre = transform.position;
            ds.rotation = transform.rotation;
            ds.surfaceNormal = Vector3.up;
            ds.surface = localCentre;
            ds.speedScale = speedScale;
            
            if (Owner && memberIndex < group.TotalMembers)
            {
                Vector3 localPos;
                group.GetMemberInfo(memberIndex, out localPos);
                // Only local x and z are scaled, so scaling a waypoint spreads or tightens the
                // formation without shifting members along local y; an offset of (1,0,2) with
                // scale (2,1,1) becomes (2,0,2).
                localPos.x *= transform.localScale.x;
                localPos.z *= transform.localScale.z;

                localCentre = transform.rotation * localPos + transform.position;

                // The ray starts at the member's placed point and points along
                // SurfaceWorldDirection. It is limited to debugConeDistance and to the owner's
                // walkableLayer mask.
                if (Physics.Raycast(new Ray(localCentre, SurfaceWorldDirection), out var hit, debugConeDistance, Owner.walkableLayer.value))
                {
                    localCentre = hit.point;
                    ds.hitSurface = true;
                    ds.surface = localCentre;
                    ds.surfaceNormal = hit.normal;
                    // The point is pushed off the hit surface along its normal; a negative
                    // keepDistanceFromSurface sinks it below the surface instead.
                    localCentre += keepDistanceFromSurface * hit.normal;
                }
            }

            ds.centre = localCentre;

            return ds;
        }
    }
}
