/*
 * Tests whether a point is seen from this transform: the point must lie inside detectionZone, and
 * a raycast from here to the point must hit nothing on rayCastLayerMask. Unlike the beam detector,
 * it uses a thin raycast and keeps no name of the blocking collider.
 */
using UnityEngine;

namespace brivatia
{
    public class LOSZoneDetector : MonoBehaviour
    {
        public ZoneBase detectionZone;

        public LayerMask rayCastLayerMask;

        bool debugShowLastDataValid;
        Vector3 debugShowLastData;
        bool debugInside;
        bool debugRayBlocked;

        public bool CheckRayCastNotBlocked(Vector3 position, out Vector3 rayEndPoint)
        {
            Ray r = new Ray(transform.position, (position - transform.position));

            RaycastHit hit;
            int lmask = rayCastLayerMask;
            bool isHit = Physics.Raycast(r, out hit, (position - transform.position).magnitude, lmask);
            rayEndPoint = (isHit ? hit.point : position);
            // True means unblocked; on a hit, rayEndPoint is the hit point, otherwise it is the
            // target position.
            return isHit == false;
        }

        public bool IsDetected(Vector3 position, out Vector3 ray_end_point)
        {
            debugShowLastData = position;
            debugShowLastDataValid = true;

            debugRayBlocked = false;
            debugInside = false;
            // With no zone assigned, nothing is ever detected.
            if(detectionZone && detectionZone.IsInside(position))
            {
                debugInside = true;
                bool hit = CheckRayCastNotBlocked(position, out ray_end_point);
                if (!hit)
                {
                    debugShowLastData = ray_end_point;
                    debugRayBlocked = true;
                }
                return hit;
            }

            ray_end_point = Vector3.zero;
            return false;
        }
    }
}
