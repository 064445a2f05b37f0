/*
 * Teleports a linked entity to a target transform once the game and main player are ready. It
 * retries resolution every frame until both exist, then disables itself so it acts only once.
 */
using UnityEngine;
using brivatia;
using Object = UnityEngine.Object;

namespace brivatia
{
    public class TeleportEntity : MonoBehaviour
    {
        [SerializeField]
        private Object _entity;

        [SerializeField]
        private Transform targetPosition;
        void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady) 
                return;
            
            EntityBase c = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(_entity);
            if (c && targetPosition)
            {
                c.OnTeleport(targetPosition);
                if (AppManagerSomerville.Helper_PlayerEntity.assetTagID == c.assetTagID)
                {
                    // The camera snaps only for the entity whose asset tag ID matches the
                    // player's.
                    AppManagerSomerville.singleton.gameStatus.cameraManager.SnapToActiveCameraFutureTrans();
                }
                enabled = false;
            }
        }

        void Reset()
        {
            targetPosition = transform;
        }
    }
}
