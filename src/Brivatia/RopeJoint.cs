/*
 * Holds a rigidbody at a fixed distance from the visuals transform. Each physics step it pushes
 * the body back onto that radius. It then removes the velocity along the rope and damps the
 * remaining velocity.
 */
using UnityEngine;

namespace brivatia
{
    public class RopeJoint : MonoBehaviour
    {
        public bool determineDistanceOnStart = true;
        public Transform visuals;

        public float spring = .1f;
        public float damper = 5;

        public float distance;

        private Rigidbody rb;

        private void Awake() {
            rb = GetComponent<Rigidbody>();
        }
        private void Start() {
            // Without this flag, or without visuals, the serialized distance is kept.
            if(determineDistanceOnStart && visuals!=null)
                distance = Vector3.Distance(rb.position, visuals.position);
        }

        private void FixedUpdate() {
            Vector3 distance_vector = rb.position-visuals.position;
            // Example: a distance of 2 with a current gap of 2.5 gives -0.5, moving the body 0.5
            // toward visuals.
            float ropeMomentum = (distance-distance_vector.magnitude);

            rb.position += ropeMomentum*distance_vector.normalized;
            
            // Gravity scaled by spring is added to the velocity. The part of this sum that lies
            // along the rope is removed by the projection next.
            Vector3 vel = distance_vector + (rb.velocity + Physics.gravity*spring);
            Vector3 projectedVel = Vector3.Project(vel,distance_vector);

            // With damper 5 and a fixedDeltaTime of 0.02, the sideways velocity is divided by 1.1.
            rb.velocity = (vel-projectedVel)/(1+damper*Time.fixedDeltaTime);
        }
    }

}
