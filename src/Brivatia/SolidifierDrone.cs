/*
 * Drives a drone between two sediment receivers. Once the game is ready it resolves both
 * receivers. When the left one is active and enabled, the drone flies to each aim point and shines
 * red charge light along that point's rotation until that receiver's solidity reaches 1. FallBack
 * chooses what comes next: left first, then right, then following. Following keeps the drone on
 * the segment between both aim points, at the place MathUtils.PositionOnLine gives for the
 * player's position tracker.
 */
using UnityEngine;

namespace brivatia
{
    public class SolidifierDrone : MonoBehaviour
    {
        [SerializeField]
        private Transform myTransform;
        /// <summary>
        /// Movement speed in units per second, used by GoTo.
        /// </summary>
        private float speed = 2;
        [SerializeField]
        private ChargeLight chargeLight;

        [Space(10)]
        [SerializeField]
        private Object sedimentLeftRef;
        [SerializeField]
        private Transform sedimentLeftAimPos;

        [Space(10)]        
        [SerializeField]
        private Object sedimentRightRef;
        [SerializeField]
        private Transform sedimentRightAimPos;

        private Transform john;
        private LightReceiver sedimentLeft;
        private LightReceiver sedimentRight;

        private enum DroneStates { READY, FOLLOWING, SOLIDIFY_LEFT, SOLIDIFY_RIGHT }
        private DroneStates currentState = DroneStates.READY;

        private void Update()
        {
            switch (currentState)
            {
                case DroneStates.READY:
                    // References are resolved only while the player tracker is unset. The drone
                    // stays READY until the left receiver is active and enabled.
                    if (AppManagerSomerville.IsGameAndMainPlayerReady && !john)
                    {
                        john = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                        sedimentLeft = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<LightReceiver>(sedimentLeftRef, false);
                        sedimentRight = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<LightReceiver>(sedimentRightRef, false);
                    }
                    if (sedimentLeft && sedimentLeft.isActiveAndEnabled)
                    {
                        currentState = DroneStates.SOLIDIFY_LEFT;
                    }
                    break;
                case DroneStates.FOLLOWING:
                    GoTo(GetFollowPlayerPosition());
                    FallBack();
                    break;
                case DroneStates.SOLIDIFY_LEFT:
                    GoTo(sedimentLeftAimPos.position);
                    // Once this receiver is solid, the light is switched off and FallBack picks
                    // the next state in the same frame.
                    if (sedimentLeft.solidity >= 1f)
                    {
                        chargeLight.SetNewCharge(EntityComponentChargePower.Power.None);
                        FallBack();
                    }
                    else
                    {
                        // Aims the light with the aim point's rotation before powering it.
                        chargeLight.transform.rotation = sedimentLeftAimPos.rotation;
                        chargeLight.SetNewCharge(EntityComponentChargePower.Power.Red);
                    }
                    break;
                case DroneStates.SOLIDIFY_RIGHT:
                    GoTo(sedimentRightAimPos.position);
                    if (sedimentRight.solidity >= 1f)
                    {
                        chargeLight.SetNewCharge(EntityComponentChargePower.Power.None);
                        // Same hand-off as the left side. FallBack re-checks the left receiver
                        // first.
                        FallBack();
                    }
                    else
                    {
                        chargeLight.transform.rotation = sedimentRightAimPos.rotation;
                        chargeLight.SetNewCharge(EntityComponentChargePower.Power.Red);
                    }
                    break;
            }
        }

        private void GoTo(Vector3 position)
        {
            // MoveTowards never overshoots. At speed 2 with a 0.5 s frame, the drone moves at most
            // 1 unit.
            myTransform.position = Vector3.MoveTowards(myTransform.position, position, speed * Time.deltaTime);
        }

        private Vector3 GetFollowPlayerPosition()
        {
            float pos = MathUtils.PositionOnLine(sedimentLeftAimPos.position, sedimentRightAimPos.position, john.position);
            // Vector3.Lerp clamps its factor to 0–1, so the result never leaves the segment
            // between the two aim points.
            return Vector3.Lerp(sedimentLeftAimPos.position, sedimentRightAimPos.position, pos);
        }

        private void FallBack()
        {
            // The left receiver is checked before the right. Because FOLLOWING calls this every
            // frame, a receiver dropping below 1 pulls the drone back to it.
            if (sedimentLeft.solidity < 1f)
            {
                currentState = DroneStates.SOLIDIFY_LEFT;
            }
            else if (sedimentRight.solidity < 1f)
            {
                currentState = DroneStates.SOLIDIFY_RIGHT;
            }
            else
            {
                currentState = DroneStates.FOLLOWING;
            }
        }
    }
}
