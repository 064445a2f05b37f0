/*
 * Caps the speed of each listed body after the frame's updates while keeping its direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    //1.0.0.72 - for ball animation clamping
    public class RigidBodyHelper : MonoBehaviour
    {
        public float maxVelocityAllowed = 1f;

        public List<Rigidbody> bodies;

        private void LateUpdate()
        {
            foreach ( var body in bodies )
            {
                // Comparing squared values avoids a square root; e.g., a limit of 2 and a speed of
                // 3 gives a speed of 2.
                if ( body.velocity.sqrMagnitude > maxVelocityAllowed * maxVelocityAllowed )
                {
                    var direction = body.velocity.normalized;
                    body.velocity = direction * maxVelocityAllowed;
                }
            }
        }
    }
}
