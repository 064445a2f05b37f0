/*
 * Each frame, in edit mode and play mode alike, asks the assigned path for the point a set
 * distance along it from the target's position. When the path reports success, it draws a blue
 * star at that point and a green arrow from the target.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    public class PathBaseDebugger : MonoBehaviour
    {
        public PathBase path;
        public UnityEngine.Transform target;

        /// <summary>
        /// The slider allows offsets from -10 to 10, which are passed straight to the path query as
        /// the distance along it.
        /// </summary>
        [Range(-10, 10)]
        public float distanceAlongPathFromTarget = 1.0f;
        public int steps = 4;
        [Range(0.01f, 10)]
        public float preprocessDistance = 0.1f;

        private void Update()
        {
            DoTests(UnityEngine.Time.deltaTime);
        }

        private void DoTests(float elapsed)
        {
            // Without a path there is nothing to query, so the frame draws nothing.
            if(path == null)
            {
                return;
            }

            UnityEngine.Vector3 finalPos;
            UnityEngine.Vector3 finalDir;
            float splineTime;
            int usedSteps;

            if(path.Optimised_FindPositionAlong(
                target.position, 
                distanceAlongPathFromTarget, 
                out finalPos, 
                out finalDir, 
                out splineTime, 
                out usedSteps))
            {
                // The star and arrow last a single frame, so they follow the target without
                // piling up.
                DebugManager.DrawStar(
                    Vector3.up, 
                    origin: finalPos, 
                    radius: 0.2f, 
                    innerRadius: 0.1f, 
                    10, 
                    colour: Color.blue);
                DebugManager.DrawArrow(
                    start: target.position, 
                    end: finalDir, 
                    colour: Color.green);
            }
        }
    }
}
