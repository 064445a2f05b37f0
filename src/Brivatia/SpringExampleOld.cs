using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Spring follower that leads the target by an offset taken from the target rigidbody's
    /// velocity.
    /// </summary>
    public class SpringExampleOld : MonoBehaviour
    {
        public Transform target;
        public float stiffness = 10.0f; // How stiff the spring is (higher value means stiffer)
        public float mass = 1.0f; // The mass of the object
        public float damping = 0.8f; // The amount of damping (0 - no damping, 1 - completely damped)

        /// <summary>
        /// Inspector fields; a shows the target's acceleration.
        /// </summary>
        public float m;
        public float a;
    
        private Vector3 lastPosition; // The last recorded position of the object
        private Vector3 lastTargetVelocity;
    
        void Start()
        {
            transform.position = target.position;
            lastPosition = target.position;
            lastTargetVelocity = Vector3.zero;
        }

        public void DoOnEnable()
        {
            Start();
        }
    
        void FixedUpdate()
        {
            var targetRigidBodyVelocity = target.GetComponent<Rigidbody>().velocity;
            // Uses only the change in speed, so turning at a steady speed gives zero.
            var targetAcceleration = (targetRigidBodyVelocity.magnitude - lastTargetVelocity.magnitude) / Time.fixedDeltaTime;
            a = targetAcceleration;
            lastTargetVelocity = targetRigidBodyVelocity;
            var deltaTime = Time.deltaTime;
            // Scales the lead offset by velocity, damping/stiffness and deltaTime squared; at a
            // fixed step of 0.02 and the defaults, that is velocity·50·0.08·0.0004.
            var targetVelocity =  targetRigidBodyVelocity * 50 * (damping/stiffness) * deltaTime * deltaTime ;
            // Calculate the target position using spring physics
            transform.position = Spring(transform.position, target.position + targetVelocity, ref lastPosition);
        }

        /// <summary>
        /// Moves a damping fraction of the way toward the target, e.g. 0 to 10 with damping 0.8
        /// gives 8.
        /// </summary>
        Vector3 Damp(Vector3 currentValue, Vector3 targetValue, float damping)
        {
            // Calculate the velocity using the damping formula
            var velocity = targetValue - currentValue;
        
            // Update the current value based on the velocity
            currentValue += velocity * damping;

            return currentValue;
        }
    
        /// <summary>
        /// A single Verlet spring step; lastValue is updated through ref to the pre-step value.
        /// </summary>
        Vector3 Spring(Vector3 currentValue, Vector3 targetValue, ref Vector3 lastValue)
        {
            // Calculate time elapsed since last frame
            float dt = Time.deltaTime;
        
            // Calculate the spring force
            Vector3 springForce = (targetValue - currentValue) * stiffness;
        
            // Calculate the damping force
            Vector3 dampingForce = currentValue - lastValue;

            // Calculate acceleration
            Vector3 acceleration = (springForce - (dampingForce * damping)) / mass;

            // Update position based on verlet integration
            Vector3 newPosition = currentValue;
            currentValue = 2 * currentValue - lastValue + acceleration * dt * dt;
            lastValue = newPosition;
            
            return currentValue;
        }
    }
}
