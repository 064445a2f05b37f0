/*
 * Decides whether a world point is seen by a light beam. The point must lie inside the cone shape
 * or the optional beam mesh, and a sphere cast from this transform to the point must hit nothing
 * on the blocking layers. IsDetected records why the last test passed or failed so that
 * GetLastDebug can report it. DistanceFromBeam measures how far a point lies from the beam's
 * footprint on the horizontal plane.
 */
using UnityEngine;

namespace brivatia
{
    public class LOSDetector : MonoBehaviour
    {
        [Header("Regular round cone shape")]
        public ShapeCone beam;
        [Header("Do we want to use a more accurate beam mesh to decide when death occurs?")]
        public Brivatia.BeamMeshGenerator beamMesh;
        [Header("Physics layer that will block the LOS")]
        public LayerMask rayCastLayerMask;

        [Header("Enable wireframe debug showing LOS state?")]
        public bool showDebug;

        bool debugShowLastDataValid;
        Vector3 debugShowLastData;
        bool debugInside;
        bool debugRayBlocked;

        string LastColliderHit = "";

        public bool CheckRayCastNotBlocked(Vector3 position, out Vector3 rayEndPoint)
        {
            Ray r = new Ray(transform.position, (position - transform.position));

            RaycastHit hit;
            int lmask = rayCastLayerMask;
            // Any collider on the mask inside the swept 0.25-radius sphere counts as blocking, but
            // only up to the point's distance, so objects beyond the point are ignored.
            bool isHit = Physics.SphereCast(r, 0.25f, out hit, (position - transform.position).magnitude, lmask);
            rayEndPoint = (isHit ?hit.point : position);
            if(isHit && hit.collider)
            {
                LastColliderHit = hit.collider.name;
            }
            return isHit == false;
        }

        /// <summary>
        /// Returns null until IsDetected has run once; after that it reports the outcome of the
        /// last call.
        /// </summary>
        public string GetLastDebug()
        {
            if (debugShowLastDataValid)
            {
                if(!debugInside)
                {
                    return "Outside Beam Area";
                }else if(debugRayBlocked)
                {
                    return "Blocked:" + LastColliderHit;
                }
                return "Hit";
            }
            return null;
        }

        public bool IsDetected(Vector3 position,out Vector3 ray_end_point)
        {
            debugShowLastData = position;
            debugShowLastDataValid = true;

            debugRayBlocked = false;
            debugInside = false;

            bool inside = false;
            // Either shape on its own is enough; with both unset, the point is never inside.
            if (beamMesh && beamMesh.IsInside(position))
            {
                inside = true;
            }

            if(beam && beam.IsInside(position, false))
            {
                inside = true;
            }

            if(inside)
            {
                debugInside = true;
                bool hit = CheckRayCastNotBlocked(position, out ray_end_point);
                if(!hit)
                {
                    debugShowLastData = ray_end_point;
                    debugRayBlocked = true;
                }
                return hit;
            }

            ray_end_point = Vector3.zero;
            return false;
        }

        public float DistanceFromBeam(Vector3 position)
        {
            Vector3 endBeamPos;
            float endBeamSize;

            RaycastHit hit;
            int lmask = rayCastLayerMask;

            // The beam ends where the forward ray first hits a blocker, or at the full
            // beamDistance. The footprint size is |tan(beamAngle/2)| times that length times 0.5,
            // capped at twice beamDistance.
            if (Physics.Raycast(transform.position, transform.forward, out hit, beam.beamDistance, lmask))
            {
                endBeamPos = hit.point;
                endBeamSize = Mathf.Abs(Mathf.Tan(beam.beamAngle * 0.5f) * hit.distance *0.5f);
            }else
            {
                endBeamPos = transform.position + transform.forward * beam.beamDistance;
                endBeamSize = Mathf.Abs(Mathf.Tan(beam.beamAngle * 0.5f) * beam.beamDistance * 0.5f);
            }

            if(endBeamSize > beam.beamDistance * 2)
            {
                endBeamSize = beam.beamDistance * 2;
            }

            // Zeroing y measures the distance on the ground plane only.
            endBeamPos.y = 0;
            position.y = 0;

            float dist = Vector3.Distance(endBeamPos, position);

            // The cap keeps half the size at most beamDistance, so the result is never negative.
            // Example: with no hit, beamDistance 10 and tan(beamAngle/2) of 0.5 give a size of
            // 2.5. A point 3 away from the end returns 3 - 1.25 = 1.75, and a point 1 away returns
            // 0.
            if (dist < beam.beamDistance && dist < endBeamSize*0.5f)
                return 0;

            return dist - endBeamSize * 0.5f;
        }
    }
}
