using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Verlet spring that pulls this transform toward the target, using this frame's and last
    /// frame's position as the implicit velocity.
    /// </summary>
    public class SpringExample : MonoBehaviour
    {
        public Transform target;
        public float stiffness = 10.0f; // How stiff the spring is (higher value means stiffer)
        public float mass = 1.0f; // The mass of the object
        public float damping = 0.8f; // The amount of damping (0 - no damping, 1 - completely damped)
    
        private Vector3 lastPosition; // The last recorded position of the object
    
        void Start()
        {
            // Starting on the target, with last position equal to it, means the spring begins at
            // rest.
            transform.position = target.position;
            lastPosition = target.position;
        }

        public void DoOnEnable()
        {
            Start();
        }
    
        void Update()
        {
            // Calculate time elapsed since last frame
            var dt = Time.deltaTime;
            if (dt <= 0f)
                return;
        
            var targetVelocity = target.position;
            var currentPosition = transform.position;
        
            // Calculate spring force
            var springForce = (targetVelocity - currentPosition) * stiffness;

            // Calculate damping force
            var dampingForce = currentPosition - lastPosition;

            // Calculate acceleration
            var acceleration = (springForce - (dampingForce * damping)) / mass;

            // Update position based on verlet integration
            var newPosition = currentPosition;
            // Verlet step x' = 2x - x_prev + a·dt², e.g. x=1, x_prev=0.9, a=0 gives 1.1.
            transform.position = 2 * currentPosition - lastPosition + acceleration * dt * dt;
            // The pre-step position becomes the previous one for next frame.
            lastPosition = newPosition;
        }
    }
}
