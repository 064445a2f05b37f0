/*
 * Free-fly debug movement for an entity. When it is toggled on, stick input on each debug tick
 * moves the owner's tracked position directly, relative to the camera, while physics and the
 * normal entity update are switched off. SetNextDebugMode flips the mode and those owner flags
 * together, and OnDebugUpdate does the moving.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentDebugMovement : EntityComponent
    {
        /// <summary>
        /// Per-axis speed in world units per second, multiplied into the camera-relative stick
        /// vector; with 10 on every axis, a full stick deflection moves the entity 10 units per
        /// second.
        /// </summary>
        private Vector3 debugControllerMoveAmount = new Vector3(10, 10, 10);

        public bool debugMovementMode { get; set; }

        public override void OnDebugUpdate(float elapsed)
        {
            base.OnDebugUpdate(elapsed);

            // An owner already queued for destruction is left untouched.
            if (owner.IsPendingDestruction())
                return;

            if (debugMovementMode)
            {
                float xRot;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out xRot, InputControllerSomerville.eTrigger.OnHeld);
                float zRot;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out zRot, InputControllerSomerville.eTrigger.OnHeld);
                float secondaryX;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out secondaryX, InputControllerSomerville.eTrigger.OnHeld);
                float secondaryY;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out secondaryY, InputControllerSomerville.eTrigger.OnHeld);

                // Only the camera's yaw is used, so pitching the camera never tilts movement on
                // the ground plane. Example: at a camera yaw of 90 with the stick fully right
                // (xRot 1), (1,0,0) rotates to (0,0,-1), so with elapsed 0.02 the position's z
                // drops by 10*1*0.02 = 0.2.
                var camRotation = Quaternion.AngleAxis(AppManager.MainCamera.transform.eulerAngles.y, Vector3.up);
                Vector3 mvt = (camRotation * new Vector3(xRot, 0, zRot)); // make rotation relative to camera (nice for debug purposes)
                // The secondary stick's vertical axis goes into local y, which a yaw-only rotation
                // keeps as world y, so it raises or lowers the entity.
                mvt += (camRotation * new Vector3(secondaryX, secondaryY, 0)); // make rotation relative to camera (nice for debug purposes)

                var pos = OwnerPositionTracker.position;
                pos.x += debugControllerMoveAmount.x * mvt.x * elapsed;
                pos.y += debugControllerMoveAmount.y * mvt.y * elapsed;
                pos.z += debugControllerMoveAmount.z * mvt.z * elapsed;

                OwnerPositionTracker.position = pos;

                // Any fluid swimmer component is reset on every tick that the entity is moved this
                // way.
                var swimmingComponent = owner.GetEntityComponent<EntityComponentFluidSwimmer>();
                if (swimmingComponent)
                {
                    swimmingComponent.OnReset();
                }
            }
        }


        public void SetNextDebugMode()
        {
            debugMovementMode = !debugMovementMode;
            // Physics is requested only while debug mode is off, and the regular entity update is
            // suppressed while it is on, so neither competes with the direct position writes.
            owner.SetPhysicsWanted(!debugMovementMode);

            owner.disableEntityUpdate = debugMovementMode;

            DebugManager.ShowTemporaryDebugText(debugMovementMode ? "Debug Movement On" : "Normal Movement Restored");
        }
    }
}
