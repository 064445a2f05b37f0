/*
 * Each frame, switches the door interaction between grab-only and no input, based on the player's
 * facing and stick direction. Passing requires stick input with squared length above 0.07. With
 * inverse false, it also requires both the player's forward and the stick direction to have a
 * non-positive dot with the doors' forward; with inverse true, both dots must be positive. While
 * passing, grabbing is turned off and IK position blending is set to 0.
 */
using UnityEngine;

namespace brivatia 
{
    public class HoldDoorTrickery : MonoBehaviour
    {
        [SerializeField] private CharacterItemInteraction01 doors;
        [SerializeField] private bool inverse;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady) {
                Transform playerTransform = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                PlayerCharacterInputState input = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetHistoricInput(0);
                Vector3 joystickValue = new Vector3(input.primaryX, input.primaryY, 0);

                bool canPass = joystickValue.sqrMagnitude > 0.07f;
                canPass = canPass && Vector3.Dot(playerTransform.forward, doors.transform.forward) > 0 == inverse;
                canPass = canPass && Vector3.Dot(joystickValue.normalized, doors.transform.forward) > 0 == inverse;
                if (canPass) {
                    doors.inputStyle = CharacterItemInteractionBase.eUserInputStyle.None;
                    doors.IKPose.positionLerpRate = 0;
                }
                else {
                    doors.inputStyle = CharacterItemInteractionBase.eUserInputStyle.GrabOnly;
                    doors.IKPose.positionLerpRate = 1;
                }
            }
        }
    }
}
