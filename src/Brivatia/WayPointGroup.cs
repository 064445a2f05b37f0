/*
 * Moves a set of transforms together along paths cached by WayPointGroupTimeline, one cache per
 * member. The master member's cache turns travelled distance into a waypoint index and a fraction
 * along the segment. Every member is then placed at that same index and fraction of its own path,
 * so members stay in step even when their paths differ in length. While playing, OnUpdate advances
 * the distance by time and speed after an optional start delay; in the editor it takes a 0 to 1
 * slider value and draws debug stars instead.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class WayPointGroup : MonoBehaviour
    {
        /// <summary>
        /// Set by WayPointGroupTimeline once the caches are built; OnUpdate places nothing until it
        /// is true.
        /// </summary>
        public bool dataIsReady { get; set; }

        [Header("Delay start?")] 
        public float delayStart;

        [Header("Should we add a distance from the surface to keep the waypoint of the floor/wall?")]
        public float keepDistanceFromSurface;
        
        public float globalSpeedScale = 4f;
           
        [Header("Choose which member will actually travel at the given speed - the rest will match % of path moved to stay in sync")]
        public int normaliseSpeedForToThisMemberIndex;
        public List<Transform> groupToMove;
        public List<Color> memberDebugColours;
        
        /// <summary>
        /// Holds one cache per member, filled by WayPointGroupTimeline.CreateData in member order.
        /// </summary>
        private List<WayPointGroupTimeline.WayPointCache> wayPointCaches = new List<WayPointGroupTimeline.WayPointCache>();

        /// <summary>
        /// Speed multiplier, taken on each update from member 0's interpolated waypoint speedScale.
        /// </summary>
        private float currentSpeedScale = 1f;
        
        private float currentDelay = 0;
        
        /// <summary>
        /// Distance travelled along the master path, in world units, while playing.
        /// </summary>
        private float currentPosition = 0;

        public int TotalMembers
        {
            get
            {
                if (groupToMove == null)
                {
                    return 0;
                }
                return groupToMove.Count;
            }
        }

        public List<WayPointGroupTimeline.WayPointCache> WayPointCaches
        {
            get { return wayPointCaches; }
        }

        public Color GetDebugColour(int member)
        {
            if (memberDebugColours == null
                || memberDebugColours.Count == 0)
            {
                return Color.white;
            }

            // Colours repeat, so with two colours member 3 gets colour 1.
            return memberDebugColours[member % memberDebugColours.Count];
        }

        public void GetMemberInfo(int member, out Vector3 localPosition)
        {
            // An out-of-range member gets a zero offset, which places it on the waypoint itself.
            if (member >= TotalMembers)
            {
                localPosition = Vector3.zero;
                return;
            }

            localPosition = groupToMove[member].localPosition;
        }

        public GroupWayPoint.WayPointData CalcWayPointData(int member, int currentWayPoint, float currentWayPointDistance)
        {
            var cache = WayPointCaches[member];

            int maxWaypointIndex = cache.points.Count - 1;
            // At or past the last waypoint, the cached point is returned as is, without the
            // keepDistanceFromSurface offset.
            if (currentWayPoint >= maxWaypointIndex)
            {
                return cache.points[maxWaypointIndex];
            }

            int indexOfOurPointAndTheOneAhead = currentWayPoint;

            var wpData0 = cache.points[indexOfOurPointAndTheOneAhead];
            var wpData1 = cache.points[indexOfOurPointAndTheOneAhead + 1];
            var wpDataGeneratedLerp = GroupWayPoint.WayPointData.Lerp(wpData0, wpData1, currentWayPointDistance);
            
            // This offset along the blended normal is added on top of any offset each
            // GroupWayPoint already applied.
            wpDataGeneratedLerp.centre += keepDistanceFromSurface * wpDataGeneratedLerp.surfaceNormal;

            return wpDataGeneratedLerp;
        }

        public WayPointGroupTimeline.WayPointCache GetMasterCache(out int masterindex)
        {
            masterindex = 0;
            // Falls back to member 0 when the chosen index is out of range. Returns null only when
            // no cache exists at the resulting index.
            if (normaliseSpeedForToThisMemberIndex >= 0
                && normaliseSpeedForToThisMemberIndex < TotalMembers)
            {
                masterindex = normaliseSpeedForToThisMemberIndex;
            }

            if (masterindex >= 0 && masterindex < WayPointCaches.Count)
            {
                return WayPointCaches[masterindex];
            }

            return null;
        }

        public void GetWaypointAndDistanceAlong(int member, float distance, out int currentWayPoint,
            out float currentWayPointDistance)
        {
            // Non-positive distances and invalid members fall through to waypoint 0 at fraction 0.
            // Distances at or past the end clamp to the last waypoint.
            if (member >= 0 && member < WayPointCaches.Count
                            && distance > 0)
            {
                var cache = WayPointCaches[member];

                if (distance >= cache.totalLength)
                {
                    currentWayPoint = cache.points.Count - 1;
                    currentWayPointDistance = 0;
                    return;
                }

                int lengthIndex = 0;
                float unitRangeStart = 0;
                float unitRangeMax = 0;
                // Walks the segments, accumulating length until the distance fits. With lengths
                // [2, 3] and distance 4, segment 0 ends at 2 and segment 1 ends at 5, so the
                // result is waypoint 1 at (4 - 2) / 3 ≈ 0.67.
                while (lengthIndex < cache.lengths.Count)
                {
                    float segmentLength = cache.lengths[lengthIndex];
                    unitRangeMax += segmentLength;
                    if (distance <= unitRangeMax)
                    {
                        float unit = distance - unitRangeStart;
                        unit /= segmentLength;

                        var wpData0 = cache.points[lengthIndex];
                        var wpData1 = cache.points[lengthIndex + 1];
                        var wpDataGeneratedLerp = GroupWayPoint.WayPointData.Lerp(wpData0, wpData1, unit);
                        
                        wpDataGeneratedLerp.centre += keepDistanceFromSurface * wpDataGeneratedLerp.surfaceNormal;

                        currentWayPoint = lengthIndex;
                        currentWayPointDistance = unit;
                        return;
                    }

                    unitRangeStart += segmentLength;

                    lengthIndex++;
                }
            }

            currentWayPoint = 0;
            currentWayPointDistance = 0;
        }

        private void Start()
        {
            currentDelay = delayStart;
        }

        public void OnUpdate(float elapsed, float debugAlong)
        {
            float debugPositionStandIn = debugAlong;
            if (Application.isPlaying)
            {
                if (currentDelay > 0)
                {

                    // The start delay consumes time first, and only the leftover advances the
                    // path. With a 0.5 s delay and frames of 0.2 s and 0.4 s, the first frame
                    // moves nothing and the second moves by 0.1 s.
                    if (currentDelay >= elapsed)
                    {
                        currentDelay -= elapsed;
                        elapsed = 0;
                    }
                    else
                    {
                        elapsed -= currentDelay;
                        currentDelay = 0;
                    }
                }

                // Distance grows by seconds times both speed factors. It is then turned into a
                // fraction of the master path length, so play mode and editor preview share the
                // code below.
                currentPosition += elapsed * globalSpeedScale * currentSpeedScale;
                int master;
                var masterCache = GetMasterCache(out master);
                float masterTotalDistance = masterCache.totalLength;

                debugPositionStandIn = currentPosition / masterTotalDistance;
            }

            if (dataIsReady && TotalMembers > 0)
            {
                int master;
                var masterCache = GetMasterCache(out master);
                // The fraction becomes a distance on the master path; values above 1 clamp to the
                // last waypoint.
                float wantDistance = debugPositionStandIn * masterCache.totalLength;

                int wpIndex;
                float wpIndexDistance;
                GetWaypointAndDistanceAlong(master, wantDistance, out wpIndex, out wpIndexDistance);

                for (int i = 0; i < TotalMembers; i++)
                {
                    // Every member uses the master's index and fraction, not a distance of its
                    // own.
                    var cwp = CalcWayPointData(i, wpIndex, wpIndexDistance);
                    if (cwp != null)
                    {
                        if (i == 0)
                        {
                            currentSpeedScale = cwp.speedScale;
                        }

                        // In play mode the members are moved; in the editor, a star along the
                        // surface normal marks each target instead.
                        if (Application.isPlaying)
                        {
                            groupToMove[i].transform.position = cwp.centre;
                        }
                        else
                        {
                            DebugManager.DrawStar(cwp.surfaceNormal,
                                cwp.centre,
                                0.25f,
                                0.125f,
                                10, GetDebugColour(i));
                        }
                    }
                }
            }
        }
    }
}
