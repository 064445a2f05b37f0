/*
 * Turns the distance this object moves along its own forward axis each frame into a spin of the
 * target about axis.
 */
using UnityEngine;
namespace brivatia
{
    public class SimpleMotionAnimator : MonoBehaviour
    {
        public enum eStyle
        {
            None,
            Translate,
            Rotate
        }

        public Transform target;
        public eStyle style = eStyle.Rotate;
        public Vector3 axis = Vector3.up;
        public float movement = 1f;

        private Vector3 lastPosition;
        private bool lastPositionValid;
    
        void Update()
        {
            // The first frame only records a position.
            if ( lastPositionValid )
            {
                Vector3 copy = transform.position - lastPosition;
                copy = Quaternion.Inverse( transform.rotation ) * copy;
                // This is the local z of the move, so forward travel is positive, backward travel
                // is negative and sideways travel is ignored.
                float forward_translation = copy.z;

                UpdateAnimation( forward_translation );
            }

            lastPosition = transform.position;
            lastPositionValid = true;
        }

        private void UpdateAnimation( float forward_travel )
        {
            if ( !target )
            {
                return;
            }

            if ( style == eStyle.Rotate )
            {
                // movement is degrees per unit of travel; e.g., a value of 1 with 0.5 units
                // forward turns the target 0.5 degrees about axis in its parent's space.
                target.localRotation = Quaternion.AngleAxis( movement * forward_travel, axis ) * target.localRotation;
            }
        }
    }
}
