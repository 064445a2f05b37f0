/*
 * Copies the linear and angular velocity of an assigned Rigidbody into the DroneRenderer on the
 * same GameObject each frame, doing nothing while either is missing.
 */
using UnityEngine;

namespace Brivatia
{
    public class DroneVelocity : MonoBehaviour
    {
        public Rigidbody rigidbody;
        DroneRenderer drone;

        private void Start()
        {
            drone = gameObject.GetComponent<DroneRenderer>();
        }

        void Update()
        {
            if (!rigidbody || !drone)
            {
                return;
            }

            drone.velocity = rigidbody.velocity;
            drone.angularVelocity = rigidbody.angularVelocity;
            
        }
    }
}
