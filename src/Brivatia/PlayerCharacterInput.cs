/*
 * Builds the player's per-frame input state from the current controller. OnReadInputs resets the
 * state and reads the stick axes with dead zones plus the two action buttons. FillOutInput then
 * derives camera-relative movement vectors from the camera's yaw. NPCSetDirection feeds a scripted
 * direction through the same FillOutInput path instead of the controller. The state is a struct
 * held here and exposed as a copy through InputState.
 */
using UnityEngine;

namespace brivatia
{
    public class PlayerCharacterInput
    {
        /// <summary>
        /// Returns a copy of the struct, so changes callers make to it do not reach this object.
        /// </summary>
        public PlayerCharacterInputState InputState
        {
            get
            {
                return state;
            }
        }
        private PlayerCharacterInputState state;

        /// <summary>
        /// Compares only the floor-aligned X and Z, within an inclusive range. For example, 0.35
        /// and 0.3 differ by 0.05, which is within the default 0.1.
        /// </summary>
        static public bool CheckMovementStable(PlayerCharacterInputState inputA, PlayerCharacterInputState inputB, float range = 0.1f)
        {
            float diffX = inputA.cameraFloorAligned3dMovementX - inputB.cameraFloorAligned3dMovementX;
            float diffZ = inputA.cameraFloorAligned3dMovementZ - inputB.cameraFloorAligned3dMovementZ;
            return Mathf.Abs(diffX) <= range && Mathf.Abs(diffZ) <= range;
        }

        public void Reset()
        {
            state.Reset();
        }

        private void GetValuesFromInput(out Vector2 primary, out Vector2 secondary,
            out bool actionAPressed, out bool actionAHeld,
            out bool actionBPressed, out bool actionBHeld)
        {
            var inputControllerManager = AppManagerSomerville.singleton.inputControllerManager;
            var input_controller = inputControllerManager.currentInputController;
            primary = Vector2.zero;
            secondary = Vector2.zero;
            // With no controller, or with player control disallowed, the sticks stay zero and all
            // buttons are false.
            if (!input_controller || !inputControllerManager.IsPlayerControlAllowed)
            {
                actionAPressed = false;
                actionBPressed = false;
                actionAHeld = false;
                actionBHeld = false;
                return;
            }
            float val;
            // An axis is written only when GetInput reports it; otherwise it stays zero.
            if (input_controller.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out val, InputControllerSomerville.eTrigger.OnHeld))
            {
                primary.x = InputControllerBase.RemoveDeadZone(val);
            }

            if (input_controller.GetInput(InputControllerSomerville.eControlType.MoveVertical, out val, InputControllerSomerville.eTrigger.OnHeld))
            {
                primary.y = InputControllerBase.RemoveDeadZone(val);
            }

            if (input_controller.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out val, InputControllerSomerville.eTrigger.OnHeld))
            {
                secondary.x = InputControllerBase.RemoveDeadZone(val);
            }

            if (input_controller.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out val, InputControllerSomerville.eTrigger.OnHeld))
            {
                secondary.y = InputControllerBase.RemoveDeadZone(val);
            }

            // Pressed is true only on the frame the button went down, while Held is true for as
            // long as it is down.
            actionAPressed = input_controller.GetInput(InputControllerSomerville.eControlType.ContextActionA, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
            actionBPressed = input_controller.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
            actionAHeld = input_controller.GetInput(InputControllerSomerville.eControlType.ContextActionA, InputControllerSomerville.eTrigger.OnHeld);
            actionBHeld = input_controller.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnHeld);
        }

        /// <summary>
        /// Undoes the camera's full rotation, including pitch and roll, on a flat XZ vector and
        /// keeps only X and Z. Without a camera, the input is returned unchanged.
        /// </summary>
        static public Vector2 ConvertToInputSpace(Vector2 worldInput)
        {
            if(AppManagerSomerville.singleton.inGameCamera)
            {
                Vector3 transformed = Quaternion.Inverse(AppManagerSomerville.singleton.inGameCamera.transform.rotation) * new Vector3(worldInput.x, 0f, worldInput.y);
                return new Vector2(transformed.x, transformed.z);
            }
            return worldInput;
        }

        public void FillOutInput(Vector2 primary, Vector2 secondary,
            bool actionAPressed, bool actionAHeld, bool actionBPressed, bool actionBHeld)
        {
            state.actionAPressed = actionAPressed;
            state.actionBPressed = actionBPressed;
            state.actionAHeld = actionAHeld;
            state.actionBHeld = actionBHeld;
            var movementX = primary.x;
            var movementZ = primary.y;
            var secondaryX = secondary.x;
            var secondaryY = secondary.y;

            state.primaryX = movementX;
            state.primaryY = movementZ;
            // Magnitude of the stick before any rotation.
            state.movement3dMagnitude = new Vector2(movementX, movementZ).magnitude;

            state.secondaryX = secondaryX;
            state.secondaryY = secondaryY;
            state.secondary3dMagnitude = new Vector2(secondaryX, secondaryY).magnitude;

            // Defaults used when no camera exists: floor-aligned movement equals the raw stick,
            // and the 2D value keeps only X.
            state.cameraFloorAligned3dMovementX = movementX;
            state.cameraFloorAligned3dMovementZ = movementZ;
            state.cameraAligned2dMovementX = movementX;
            state.cameraAligned2dMovementZ = 0.0f;
            state.cameraYawUsed = 0.0f;

            //We use these for the player controls but not for flying
            if (AppManagerSomerville.singleton.inGameCamera)
            {
                var quat = AppManagerSomerville.singleton.inGameCamera.transform.rotation;
                var forward = AppManagerSomerville.singleton.inGameCamera.transform.forward;
                // Keeps only the camera's yaw, so looking up or down does not change floor
                // movement.
                quat = Quaternion.AngleAxis(quat.eulerAngles.y, Vector3.up);
                // forward is rebuilt from the yaw-only rotation and is therefore level.
                forward = quat * Vector3.forward;
                var inverse = quat;

                // eulerAngles.y lies in 0 to 360.
                state.cameraYawUsed = inverse.eulerAngles.y;
                // Rotates the stick into world floor space. With camera yaw 90, stick up (0, 1)
                // becomes world X 1, Z 0.
                var newVec = inverse * new Vector3(movementX, 0f, movementZ);
                state.cameraFloorAligned3dMovementX = newVec.x;
                state.cameraFloorAligned3dMovementZ  = newVec.z;

                newVec = inverse * new Vector3(state.cameraAligned2dMovementX, 0f, state.cameraAligned2dMovementZ);
                state.cameraAligned2dMovementX = newVec.x;
                state.cameraAligned2dMovementZ = newVec.z;

                // Tilts floor movement so that up becomes the reverse of the level camera forward.
                inverse = Quaternion.FromToRotation(Vector3.up, -forward);
                state.cameraScreenAligned3dMovement = inverse * new Vector3(state.cameraFloorAligned3dMovementX, 0f, state.cameraFloorAligned3dMovementZ);
                inverse = quat;
                // The secondary stick is treated as X/Y in the vertical plane and is only rotated
                // by yaw.
                state.secondaryCameraScreenAligned3dMovement = inverse * new Vector3(state.secondaryX, state.secondaryY, 0.0f);
            }
        }

        public virtual void OnReadInputs(bool allowInputWithCameraDirection, bool useFakeInput = false, float fakeMoveHorizontal = 0.0f, float fakeMoveVertical = 0.0f)
        {
            // Reset first so that, when the game is not ready, callers see zero input rather than
            // the last frame's.
            state.Reset();
            if (AppManagerSomerville.IsGameReady)
            {
                GetValuesFromInput(out Vector2 primary, out Vector2 secondary,
                                    out bool actionAPressed, out bool actionAHeld,
                                    out bool actionBPressed, out bool actionBHeld);
                FillOutInput(primary, secondary,
                             actionAPressed, actionAHeld, actionBPressed, actionBHeld);
                // Only primaryX and the floor-aligned Z are overwritten; the other derived fields
                // keep the values from the real stick.
                if (useFakeInput)
                {
                    state.primaryX = fakeMoveHorizontal;
                    state.cameraFloorAligned3dMovementZ = fakeMoveVertical;
                }
            }
        }

        // An entry point for NPCs to script the player's movement
        public void NPCSetDirection(Vector2 normalisedDirection, float magnitude = 1.0f)
        {
            var primaryDir = normalisedDirection * magnitude;
            if (AppManagerSomerville.singleton.inGameCamera)
            {
                // Flip it to push back into floor space
                Vector3 transformed = Quaternion.AngleAxis(-AppManagerSomerville.singleton.inGameCamera.transform.eulerAngles.y, Vector3.up) * new Vector3(primaryDir.x, 0f, primaryDir.y);
                primaryDir.x = transformed.x;
                primaryDir.y = transformed.z;
            }
            var secondary = Vector2.zero;
            // Buttons and the secondary stick are cleared, so scripted movement never triggers
            // actions.
            FillOutInput(primaryDir, secondary, false, false, false, false);
        }
    }
}
