/*
 * When a collider with an attached rigidbody enters this trigger, moves that body to the teleport
 * transform's position and rotation. It can also zero the body's linear and angular velocity.
 */
using UnityEngine;

namespace brivatia
{
    public class TeleportRigidbodyOnEnter : MonoBehaviour
    {
        public bool resetVelocity = true;
        public Transform teleportPosition;

        private void OnTriggerEnter(Collider other) {
            // Colliders without a rigidbody are ignored.
            if(other.attachedRigidbody)
            {
                other.attachedRigidbody.position = teleportPosition.position;
                other.attachedRigidbody.rotation = teleportPosition.rotation;

                if(resetVelocity)
                {
                    other.attachedRigidbody.velocity = Vector3.zero;
                    other.attachedRigidbody.angularVelocity = Vector3.zero;
                }
            }
        }
    }
}
