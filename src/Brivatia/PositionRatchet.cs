/*
 * Moves this object along direction so it follows the player's tracked position in its parent's
 * space, but only forward.
 */
using UnityEngine;

namespace brivatia
{
    public class PositionRatchet : MonoBehaviour
    {
        public Vector3 direction = Vector3.forward;
        public float offset = 0f;

        void Update()
        {
            var parentLocalPosition = AppManagerSomerville.Helper_PlayerEntity.PositionTracker.position;
            var delta = this.transform.parent.InverseTransformPoint( parentLocalPosition ) - this.transform.localPosition;

            if ( delta.sqrMagnitude == 0 )
            {
                return;
            }

            // The projection plus offset is clamped at 0; e.g., with a forward direction, a delta
            // z of 3 moves the object 3 units and a delta z of -2 does not move it.
            this.transform.localPosition = this.transform.localPosition + ( this.direction * Mathf.Max( 0, Vector3.Dot( delta, this.direction ) + this.offset ) );
        }
    }
}
