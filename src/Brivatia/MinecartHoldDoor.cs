/*
 * Each frame, drives two external forces on a door from a forward raycast and the state of up to
 * two minecarts. The door and minecarts are resolved once through ReferencingUtils, and resolving
 * is retried until the first minecart exists. An obstacle in front of the door keeps it open
 * unless a minecart is in use, in which case the opening force is switched off and a blocking
 * force may hold the door. The blocking strength rises the closer the obstacle is.
 */
using UnityEngine;

namespace brivatia
{
    public class MinecartHoldDoor : MonoBehaviour
    {
        [SerializeField]
        private UnityEngine.Object doorRef;
        [SerializeField]
        private UnityEngine.Object minecartRef;
        [SerializeField]
        private UnityEngine.Object optional2ndMinecartRef;
        [SerializeField]
        private InteractionExternalForce openDoorForce;
        [SerializeField]
        private InteractionExternalForce blockDoorForce;
        [SerializeField]
        private float maxRayDistance = 1.5f;
        [SerializeField]
        private float ignoreCollisionUnder = 0.2f;
        [SerializeField]
        private LayerMask blocker = 1 << 8 | 1 << 16;

        private CharacterItemInteractionBase minecart;
        private CharacterItemInteractionBase optional2ndMinecart;
        private CharacterItemInteractionBase door;

        private void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (!minecart)
            {
                minecart = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(minecartRef);
                optional2ndMinecart = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(optional2ndMinecartRef);
                door = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(doorRef);
                if (!minecart)
                {
                    return;
                }
            }
                
            var autoOpen = openDoorForce.isActiveAndEnabled;
            // The door's transmitter value must exceed ignoreCollisionUnder before blocking
            // applies, and blocking never applies while the opening force is active.
            blockDoorForce.enabled = !autoOpen && door.GetTransmitterData() > ignoreCollisionUnder;

            var adjustedDistance = maxRayDistance;
            var hasHit = Physics.Raycast(transform.position, transform.forward, out var hitData, maxRayDistance, blocker);
            if (hasHit)
            {
                // A cart in use means the door is closing. The opening force is turned off, and
                // the blocking rule is applied again without the auto-open condition.
                var isClosing = minecart.IsInUse || (optional2ndMinecart && optional2ndMinecart.IsInUse);
                if (isClosing)
                {
                    openDoorForce.enabled = false;
                    blockDoorForce.enabled = door.GetTransmitterData() > ignoreCollisionUnder;
                }
                else
                {
                    openDoorForce.enabled = true;
                }

                adjustedDistance = hitData.distance;
            }
            else
            {
                openDoorForce.enabled = true;
            }

            // Multiplication binds before subtraction, so this is 1 minus the squared distance
            // ratio. For example, a hit at 0.75 with a max of 1.5 gives a ratio of 0.5, so the
            // value is 0.75. A miss keeps the full distance, so the value is 0.
            var blockValue = 1 - adjustedDistance / maxRayDistance * (adjustedDistance / maxRayDistance);
            // The chained assignment writes the same value to both the mover's target and the
            // upper end of its active range.
            blockDoorForce.autoMover.targetValue = blockDoorForce.autoMover.activeRange.y = blockValue;
        }
    }
}
