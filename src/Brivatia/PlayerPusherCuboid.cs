using UnityEngine;

namespace brivatia
{
    //physical barrier to keep player from entering an area - works better than a physics cuboid
    public class PlayerPusherCuboid : MonoBehaviour
    {
        [Header( "How fast player will be pushed of cuboid if they enter" )]
        public float pushSpeed = 10f; //how fast we push the player away if they enter

        [Header( "Set offset to move point pushed away from players root" )]
        public Vector3 offset;

        /// <summary>
        /// Each frame, if the player point plus offset lies inside this object's scaled box, the
        /// player is moved toward the box's +Z face.
        /// </summary>
        private void Update()
        {
            if ( !AppManagerSomerville.IsGameAndMainPlayerReady )
            {
                return;
            }

            Vector3 checkPoint = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;

            //if inside we need a small movement to push away slowly
            Vector3 localPointToBoxCenter = Quaternion.Inverse( transform.rotation ) * ( ( checkPoint + offset ) - transform.position );
            bool insideBounds = false;

            // The box size comes from localScale, so the unit-cube extent assumes the object has
            // no scaled parent.
            float halfX = transform.localScale.x * 0.5f;
            float halfY = transform.localScale.y * 0.5f;
            float halfZ = transform.localScale.z * 0.5f;

            if ( localPointToBoxCenter.x > -halfX && localPointToBoxCenter.x < halfX && localPointToBoxCenter.y > -halfY &&
                localPointToBoxCenter.y < halfY && localPointToBoxCenter.z > -halfZ && localPointToBoxCenter.z < halfZ )
            {
                insideBounds = true;
            }

            if ( insideBounds )
            {
                // Only local Z is snapped to the +Z face, so the player is always pushed out that
                // one side, keeping their X and Y.
                localPointToBoxCenter.z = transform.localScale.z * 0.5f;
                insideBounds = true;
            }

            if ( insideBounds )
            {
                //get actual point in space
                Vector3 positionOnCuboid = transform.rotation * localPointToBoxCenter + transform.position;
                positionOnCuboid = positionOnCuboid -offset;  //adjust for height offset

                //build a movement to apply
                float elapsed = Time.deltaTime;
                float move = pushSpeed * elapsed;

                //clamp movement to the push distance for this frame
                Vector3 midMovement = positionOnCuboid - checkPoint;

                // The push is capped at pushSpeed * deltaTime per frame, for example 10 * 0.016 =
                // 0.16 units, so the player slides out rather than snapping.
                if ( midMovement.magnitude > move )
                {
                    positionOnCuboid = midMovement.normalized * move + checkPoint;
                }

                AppManagerSomerville.Helper_PlayerEntity.MoveToNewPosition( positionOnCuboid, false );
            }
        }
    }
}
