/*
 * Adds gating tests to the base IK target point, so its goal is requested only while every enabled
 * test passes. The base class calls IsActive each frame before it posts the goal, and any failing
 * test makes it return false. IsActive checks that the game and main player are ready and the
 * affected entity exists. It then applies, when enabled, the facing test, the zone test and the
 * pending-turn test, and last checks any required analog or digital input.
 */
using RootMotion.FinalIK;
using UnityEngine;
using brivatia;

namespace brivatia
{
    // may want to derive from this
    // if IKRequestType ownership changes then this needs an override of class it's attached to!
    // goal is to make Biped and non-Biped targets available for use.
    public class BipedIKTargetPoint : BipedIKTargetPointBase
    {
        //
        //
        // may want to add "will this be used"
        [Header("Is an input required?")]
        public InputControllerSomerville.eControlType requiredInput;
        public InputControllerSomerville.eDigitalInput digitalInput;

        //
        // may want to add "will this be used"
        [Header("Do we only apply IK when facing the target?")]
        public bool onlyWhenFacingTarget = true;
        /// <summary>
        /// When set, IsActive returns false while the player controller has a root-motion yaw
        /// pending.
        /// </summary>
        public bool disableDuring180 = true;
        
        //
        [Header("Do we only apply IK when in a zone")]
        public ZoneBase triggerZone;

        //
        protected override bool IsActive()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return false;

            // Uses the referenced entity, or the player entity when no reference is set.
            var targetEntity = (EntityBase)this.entityReference ?? AppManagerSomerville.Helper_PlayerEntity;
            if (!targetEntity)
                return false;

            //
            if (onlyWhenFacingTarget)
            {
                // Moves the point into the entity's local frame, so a negative z means it is
                // behind; with the entity at the origin facing +z, a point at (0,1,-2) gives z =
                // -2 and the test fails.
                Vector3 localPos = Quaternion.Inverse(targetEntity.PositionTracker.rotation) * (this.transform.position - targetEntity.WorldPosition);
                if (localPos.z < 0)
                    return false;
            }

            //
            if (triggerZone)
            {
                // Only the entity's position counts, so the point itself may lie outside the zone.
                if (!triggerZone.IsInside(targetEntity.WorldPosition))
                    return false;
            }

            //
            var bipedIKManager = targetEntity.GetEntityComponent<EntityComponentIKManagerBiped>();
            if (disableDuring180)
            {
                var playerController = targetEntity.GetEntityComponent<EntityComponentMasterPlayerController>();
                // Entities without a player controller pass this test.
                if (playerController && playerController.stateDrivenCharacter.IsPendingRootMotionYaw)
                    return false;
            }

            //
            //
            if (requiredInput != default(InputControllerSomerville.eControlType) && 
                !AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(requiredInput, InputControllerSomerville.eTrigger.OnHeld))
            {
                // The default enum value means no control is required; any other value must be
                // held this frame.
                return false;
            }

            // As with the control above, the default value skips this test and any other value
            // must test true.
            if (digitalInput != default(InputControllerSomerville.eDigitalInput) &&
                !AppManagerSomerville.singleton.inputControllerManager.currentInputController.TestDigitalInput(digitalInput))
            {
                return false;
            }

            return true;
        }
    }
}
