/*
 * Owns the ordered waypoint list, builds each WayPointGroup's per-member path caches from it, and
 * drives every group each frame. For each member, CreateData asks every GroupWayPoint for that
 * member's data and records segment lengths between consecutive centres. Because the component
 * also runs in edit mode, Update keeps calling OnUpdate with the debugPositionAlong slider so
 * paths can be previewed. A group's caches are rebuilt whenever their count no longer matches its
 * member count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    [ExecuteAlways]
    public class WayPointGroupTimeline : MonoBehaviour
    {
        public Color debugColour = Color.green;

        public Color debugSpeedColour = Color.red;

        public string wayPointDebugName = "wp_{0}";

        public bool showDebugAlways;

        /// <summary>
        /// Editor preview position, as a fraction of the master path; while playing, groups follow
        /// their own travelled distance instead.
        /// </summary>
        [Range(0f, 1f)] public float debugPositionAlong;

        public List<GroupWayPoint> wayPoints;

        public int selectedDebugGroupIndex;

        public List<WayPointGroup> groups;

        [Header("Should we look for the nearest surface?")]
        public LayerMask walkableLayer;

        private int TotalWayPoints
        {
            get
            {
                if (wayPoints == null)
                {
                    return 0;
                }
                return wayPoints.Count;
            }
        }

        private bool HasValidData
        {
            get { return groups != null && TotalWayPoints > 0; }
        }

        private void Start()
        {
            for (int i = 0; i < groups.Count; i++)
            {
                CreateData(groups[i], true);
            }
        }

        private void CreateData(WayPointGroup group, bool force)
        {
            if (group == null)
            {
                return;
            }

            // Without force, a group that is already ready is skipped during play; every call
            // shown passes force.
            if (!force)
            {
                if (Application.isPlaying)
                {
                    if (group.dataIsReady)
                    {
                        return;
                    }
                }
            }

            group.dataIsReady = true;

            group.WayPointCaches.Clear();

            for (int j = 0; j < group.TotalMembers; j++)
            {
                var cache = new WayPointCache();
                cache.totalLength = 0;
                for (int i = 0; i < TotalWayPoints; i++)
                {
                    var wpData = wayPoints[i].CalcData(group, j);
                    cache.points.Add(wpData);

                    if (i > 0)
                    {
                        // Segment i-1 joins points i-1 and i. For centres (0,0,0), (3,0,0) and
                        // (3,4,0), the lengths are [3, 4] and totalLength is 7.
                        float dist = (cache.points[i].centre - cache.points[i - 1].centre).magnitude;
                        cache.lengths.Add(dist);
                        cache.totalLength += dist;
                    }
                }

                group.WayPointCaches.Add(cache);
            }

        }

        private void Update()
        {
            float elapsed = Time.deltaTime;
            if (!HasValidData)
            {
                return;
            }

            int startIndex = 0;
            for (int i = startIndex, n = groups.Count; i < startIndex + n; i++)
            {
                var group = groups[i];
                if (group)
                {
                    // Adding or removing members changes TotalMembers, which triggers a full
                    // rebuild here.
                    if (group.WayPointCaches == null
                        || group.WayPointCaches.Count != group.TotalMembers)
                    {
                        CreateData(group, true);
                    }

                    group.OnUpdate(elapsed, debugPositionAlong);
                }
            }
        }

        public class WayPointCache
        {
            public float totalLength;
            /// <summary>
            /// Holds one entry fewer than points: lengths[i] is the distance from points[i] to
            /// points[i+1].
            /// </summary>
            public List<float> lengths = new List<float>();
            public List<GroupWayPoint.WayPointData> points = new List<GroupWayPoint.WayPointData>();
        }
    }
}
