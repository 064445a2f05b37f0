/*
 * Places this object at the target's offset position, but never further than maxDistanceFromPlayer
 * from the player's offset position. When the target is too far, the indicator is pulled back
 * along the line toward the player.
 */
using UnityEngine;

namespace brivatia
{
    public class TargetIndicator : MonoBehaviour
    {
        [SerializeField] 
        private float maxDistanceFromPlayer = 10;

        [SerializeField] 
        private Object _target;
        [Space]
        [SerializeField] 
        private Vector3 playerOffset;
        [SerializeField] 
        private Vector3 targetOffset;
        
        #region Values
        
        private Transform my;
        private Transform player;
        private Transform target;
        private float sqrMaxDist;

        #endregion

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
            {
                return;
            }
            if (!player || !target)
            {
                my = transform;
                // Everything is resolved again until both the player and the target are found; a
                // target that does not resolve yet is retried on the next frame.
                target = _target.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
                player = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
            }
            if (!target)
            {
                return;
            }

            Vector3 tPos = target.position + targetOffset;
            Vector3 pPos = player.position + playerOffset;
            
            Vector3 v = tPos - pPos;
            
            // Comparing squared lengths avoids a square root. With a limit of 10 and a target 15
            // away, the indicator sits 10 units from the player in the target's direction.
            if(v.sqrMagnitude <= maxDistanceFromPlayer * maxDistanceFromPlayer)
            {
                my.position = tPos;
            }
            else
            {
                my.position = pPos + v.normalized * maxDistanceFromPlayer;
            }
        }
    }
}
