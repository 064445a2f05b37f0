/*
 * Makes this object trail its parent on a damped spring instead of following it rigidly. Each
 * frame it first cancels the translation inherited from the parent. It then takes one Verlet step
 * that pulls its world position toward the parent's position, with the previous position serving
 * as implicit velocity.
 */
using UnityEngine;




namespace Brivatia
{
    public class StalkerSpring : MonoBehaviour
    {
        public float stiffness = 300;
        public float damping = 300;
        public float mass = 1;

        public SmoothVelocity smoothVelocity;

        private Vector3 initialLocalPosition;
        private Vector3 lastPosition;
        private Vector3 lastParentPosition;

        // Start is called before the first frame update
        void Start()
        {
            initialLocalPosition = transform.localPosition;
            lastPosition = transform.position;
            lastParentPosition = transform.parent.position;
        }

        // Update is called once per frame
        void Update()
        {
            var dt = Time.deltaTime;

            // apply parent translation
            var parentPosition = transform.parent.position;
            // Undoes this frame's parent movement so the child stays put in world space and the
            // spring does the catching up.
            transform.position -= parentPosition - lastParentPosition;
            lastParentPosition = parentPosition;
            
            
            var target = parentPosition;
            var current = transform.position;
            
            // spring force
            var restoring = (target-current) * stiffness;
            // This is the displacement since last frame, used as velocity without dividing by dt.
            var velocity = (current - lastPosition);
            var dampingF = (restoring - velocity * damping)/mass;

            var priorPosition = current;
            // Verlet step: next = 2·current − previous + acceleration·dt².
            transform.position = 2 * current - lastPosition + dampingF * dt * dt;
            
            lastPosition = priorPosition;
            
            
            
        }
    }
}
