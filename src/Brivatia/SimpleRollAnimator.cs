/*
 * Rolls the target as this object moves, in edit mode as well as play mode, by turning each
 * frame's travel into world rotation about an axle.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class SimpleRollAnimator : MonoBehaviour
    {
        public Transform target;
        public float circumference = Mathf.PI * 2f;

        private Vector3 lastPosition;
        private bool lastPositionValid;

        void Update()
        {
            if ( lastPositionValid )
            {
                Vector3 translation = transform.position - lastPosition;

                if ( translation == Vector3.zero )
                {
                    return;
                }

                // The axle lies at right angles to both the travel direction and the vertical.
                Vector3 axleVector = Vector3.Cross( translation.normalized, -Vector3.up );

                // The angle is the distance divided by the circumference, in turns; with the
                // default of 2π, one unit of travel turns about 57.3 degrees.
                UpdateAnimation( axleVector, ( translation.magnitude * 360 ) / circumference );
            }

            lastPosition = transform.position;
            lastPositionValid = true;
        }

        private void UpdateAnimation( Vector3 axis, float angle )
        {
            if ( !target )
            {
                return;
            }

            target.rotation = Quaternion.AngleAxis( angle, axis ) * target.rotation;
        }
    }
}
