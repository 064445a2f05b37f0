/*
 * Pushes a rigidbody away from whatever touches it and adds a random jitter force on every physics
 * step. It adds a CollisionTriggerHook to its own object, then reads and clears the hook's flag in
 * FixedUpdate. On contact it applies a force of forceMultiplier along the direction from the
 * contact to itself.
 */
using UnityEngine;

namespace brivatia
{
    public class PushableObject : MonoBehaviour
    {
        //Public Variables
        public float forceMultiplier = 10.0f;

        //Private Variables
        CollisionTriggerHook triggerHook;
        bool triggered = false;
        Rigidbody objectRigidbody;

        //Inspector Parameters
        public Vector3 minimumConstantForce;
        public Vector3 maximumConstantForce;

        void Awake()
        {
            this.objectRigidbody = this.GetComponent<Rigidbody>();
        }

        void Start()
        {
            this.triggerHook = base.gameObject.AddComponent<CollisionTriggerHook>();
        }

        void FixedUpdate()
        {
            this.triggered = this.triggerHook.triggered;
            if (this.triggered && this.objectRigidbody != null)
            {
                // otherCollider is never cleared, so once a trigger contact has been recorded, its
                // transform is used for later contacts as well.
                Transform otherTransform =
                    this.triggerHook.otherCollider == null ? this.triggerHook.otherCollision.transform : this.triggerHook.otherCollider.transform;

                if (otherTransform != null)
                {
                    this.objectRigidbody.AddForce((base.transform.position - otherTransform.position).normalized * this.forceMultiplier);
                }
            }

            this.triggered = false;
            this.triggerHook.triggered = false;

            // Add noise
            if (this.objectRigidbody != null)
            {
                // Each axis is drawn between the minimum and maximum vectors and scaled by the
                // step length. For example, a maximum of 5 with 0.02 s steps gives at most 0.1.
                this.objectRigidbody.AddForce(
                    new Vector3(
                        Random.Range(this.minimumConstantForce.x, this.maximumConstantForce.x),
                        Random.Range(this.minimumConstantForce.y, this.maximumConstantForce.y),
                        Random.Range(this.minimumConstantForce.z, this.maximumConstantForce.z)
                     )
                     * Time.fixedDeltaTime
                );
            }

        }
    }
}
