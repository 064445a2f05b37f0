/*
 * Spawns a leg visual effect at a point found by raycasting from this object in a random direction
 * within a radius, when EmitLeg is called and either no velocity source is assigned or its speed
 * meets the threshold. With a velocity source, the random direction is blended toward forward by
 * rangeCheck.
 */
using UnityEngine;
using UnityEngine.VFX;

namespace Brivatia
{
    [ExecuteInEditMode]
    public class StalkerLegVFX_Script : MonoBehaviour
    {
        private VisualEffect VFX;
        public float radius;
        public LayerMask layerMask;
        public SmoothVelocity stalkerDirection;
        public float speedRequiredToSpawn = 4;
        Vector3 randomXYZ;
        [Range(0f, 1f)]
        public float rangeCheck;
        public bool showDebug;

        void Start()
        {
            VFX = GetComponent<VisualEffect>();
        }

        void Update()
        {
            if (showDebug)
            {
                Debug.DrawRay(this.transform.position, randomXYZ * radius, Color.green);
            }
        }

        public void EmitLeg()
        {
            if (!stalkerDirection || stalkerDirection.speed >= speedRequiredToSpawn)
            {

                RaycastHit hit;
                if (stalkerDirection)
                {
                    // Range components are in -1 to 1 and are not normalized; with rangeCheck 1
                    // the ray points straight forward, and with 0 it is fully random.
                    Vector3 target = Vector3.Lerp(new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)), this.transform.forward, rangeCheck);
                    randomXYZ = target;
                }
                else
                {
                    randomXYZ = new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                }

                // A miss within radius spawns nothing.
                if (Physics.Raycast(transform.position, randomXYZ, out hit, radius, layerMask))
                {
                    VFX.SetVector3("BasePosition", hit.point);
                    VFX.SendEvent("OnPlay");
                }
            }
        }
    }
}
