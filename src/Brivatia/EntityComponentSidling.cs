/*
 * Runs a sidling action as a small state machine that advances once per update using the input at
 * index 0 of the character's input history. Ready starts the sidle animation when the owner
 * follows a path inside a "sidle_zone" shape, choosing the start side from the facing along the
 * path. Active keeps the left and right animator bools in step with lateral input. After a minimum
 * time, leaving the zone or the path fires the end trigger. An exit mode then holds the last
 * direction until animator layer 0 is tagged "loco", and Finish clears the triggers and returns to
 * Ready. OnOwnerInitialised must run first, because every update goes through the cached character
 * and path follower.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using brivatia;

namespace brivatia
{
    public class EntityComponentSidling : EntityComponent
    {
        [Header("EntityComponentSidling")]
        public Rigidbody owningRigidBody;
        [NonSerialized]
        public StateDrivenCharacterBase stateDrivenCharacterBase;

        /// <summary>
        /// Optional: every use tests it with Unity's implicit bool. Without one, Ready never starts
        /// a sidle and the intent checks fall back to raw primaryX.
        /// </summary>
        private EntityComponentPathFollower pathFollower;

        [Header("How much input is required to make player move left or right when in sidle zone")]
        public float inputRequired = 0.5f;

        [Header("How quickly to lerp to animation origin")]
        public float lerpToPositionRate = 0.5f;

        [Header("Animation Data")]
        public string animTriggerActionStart = "trigger_start_sidle_action";
        public string animTriggerActionEnd = "trigger_end_sidle_action";
        public string animTriggerActionLeft = "intend_left";
        public string animTriggerActionRight = "intend_right";
        public string animContextInt = "sidle_context_int";
        [Header("Context values to indicate which side we start sidling from")]
        public int animContextStartLeft;
        public int animContextStartRight = 1;

        [Header("Ensure the animator gets enough time to start before the player is allowed to exit sidling")]
        public float minimumTimeBeforeExit = 2.0f;

        /// <summary>
        /// None is the "no transition this frame" result of UpdateAction; only a non-None result is
        /// ever stored in mode.
        /// </summary>
        public enum eMode
        {
            None = 0,
            Ready = 1,
            Active = 2,
            ExitingLeft = 3,
            ExitingRight = 4,
            Finish = 5
        }

        private eMode mode = eMode.Ready;
        private float modeTimer = 0f;
        /// <summary>
        /// Refreshed through the out parameter of each Ready and Active zone test; LerpToPosition
        /// reads it.
        /// </summary>
        private ShapePrimitive zoneShape = null;
        /// <summary>
        /// Last direction given to the animator; it chooses ExitingRight or ExitingLeft. It is
        /// written only on frames where a direction flag is true, so a frame with neither keeps the
        /// old value.
        /// </summary>
        private bool isMovingRight = false;

        private void DoReset()
        {
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            // Both lookups are cached once here; later calls rely on them instead of searching
            // each frame.
            pathFollower = owner.GetEntityComponent<EntityComponentPathFollower>();
            stateDrivenCharacterBase = owner.GetComponentInChildren<StateDrivenCharacterBase>();
            DoReset();
        }

        public override void OnReset()
        {
            DoReset();
        }

        /// <summary>
        /// Teleporting routes to the same reset as OnReset; mode, timer and direction are not
        /// touched there.
        /// </summary>
        public override void OnOwnerTeleported(bool isNavLinkTeleport = false)
        {
            DoReset();
        }

        public override void OnUpdate(float elapsed)
        {
            PlayerCharacterInputState input = stateDrivenCharacterBase.GetHistoricInput(0);
            UpdateAction(elapsed, input);
        }

        /// <summary>
        /// While the path follower is on a path or zone centre, the stick is projected onto the
        /// path tangent at currentPathYaw and its lateral offset is tested, so "left" is relative
        /// to the path rather than the screen. Passing anyInput lowers the threshold to 0, so any
        /// leftward offset counts.
        /// </summary>
        private bool InputIntendLeft(PlayerCharacterInputState input, bool anyInput = false)
        {
            float minRequired = anyInput ? 0.0f : -inputRequired;
            if (pathFollower && pathFollower.IsFollowingPathOrZoneCentre)
            {
                Vector3 direction, lookAheadDirection;
                float lateralOffset, verticalOffset;
                input.GetPathInputTangent(pathFollower.currentPathYaw, out direction, out lookAheadDirection, out lateralOffset, out verticalOffset);
                return lateralOffset < minRequired;
            }
            return input.primaryX < minRequired;
        }

        /// <summary>
        /// Mirror of InputIntendLeft with a positive threshold; the same path projection applies.
        /// </summary>
        private bool InputIntendRight(PlayerCharacterInputState input, bool anyInput = false)
        {
            float minRequired = anyInput ? 0.0f : inputRequired;
            if (pathFollower && pathFollower.IsFollowingPathOrZoneCentre)
            {
                Vector3 direction, lookAheadDirection;
                float lateralOffset, verticalOffset;
                input.GetPathInputTangent(pathFollower.currentPathYaw, out direction, out lookAheadDirection, out lateralOffset, out verticalOffset);
                return lateralOffset > minRequired;
            }
            return input.primaryX > minRequired;
        }

        /// <summary>
        /// Inverse of the main camera's rotation, used to turn world vectors into camera space.
        /// </summary>
        private Quaternion CameraInverseRotation
        {
            get { return Quaternion.Inverse(AppManager.MainCamera.transform.rotation); }
        }

        /// <summary>
        /// Puts the owner's forward into camera space and tests its x. Facing straight away from
        /// the camera gives x = 0, which counts as right.
        /// </summary>
        private bool IsFacingCameraRelativeLeft()
        {
            return (CameraInverseRotation * OwnerPositionTracker.forward).x < 0;
        }

        /// <summary>
        /// True once the base layer's current state has the "loco" tag; the exit modes wait for
        /// this before finishing.
        /// </summary>
        private bool IsAnimatorIsBackOnMainLoco()
        {
            return Utils.CheckAnimatorTag(stateDrivenCharacterBase.ikManager.owningAnimator, 0, "loco");
        }

        private Vector3 DetectionPoint()
        {
            return OwnerPositionTracker.position;
        }

        /// <summary>
        /// Each mode branch only sets local flags and a requested next mode. The transition, the
        /// timer and the animator bools are applied once after the switch, so every branch shares
        /// the same bookkeeping.
        /// </summary>
        private void UpdateAction(float elapsed, PlayerCharacterInputState input)
        {
            bool animateContext = false;
            bool animateLeft = false;
            bool animateRight = false;
            eMode newMode = eMode.None;

            switch (mode)
            {
                case eMode.Ready:
                    // All four conditions must hold in the same frame: a path follower that is
                    // following, the owner inside the zone, no current path or a current path
                    // whose m_TempPath is false, and then a facing check that picks the side.
                    if (pathFollower && pathFollower.IsFollowingPathOrZoneCentre)
                    {
                        if (ShapeManager.IsInside("sidle_zone", DetectionPoint(), out zoneShape))
                        {
                            PathBase currentPath = pathFollower.GetCurrentPath();
                            if (!currentPath || !currentPath.m_TempPath)
                            {
                                // Facing against the path direction starts from the left context
                                // with the left bool set; facing along it uses the right context
                                // and bool.
                                if (!pathFollower.IsFacingForwardAlongPath())
                                {
                                    // Setting Start while resetting End keeps an End trigger left
                                    // over from an earlier sidle from ending this one straight
                                    // away.
                                    stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(animTriggerActionStart);
                                    stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerActionEnd);
                                    stateDrivenCharacterBase.ikManager.owningAnimator.SetInteger(animContextInt, animContextStartLeft);
                                    animateLeft = true;
                                    animateContext = true;
                                    newMode = eMode.Active;
                                }
                                else
                                {
                                    stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(animTriggerActionStart);
                                    stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerActionEnd);
                                    stateDrivenCharacterBase.ikManager.owningAnimator.SetInteger(animContextInt, animContextStartRight);
                                    animateRight = true;
                                    animateContext = true;
                                    newMode = eMode.Active;
                                }
                            }
                        }
                    }
                    break;
                case eMode.Active:
                    // Evaluated before the exit test so that zoneShape tracks the current zone
                    // every Active frame.
                    bool isInside = ShapeManager.IsInside("sidle_zone", DetectionPoint(), out zoneShape);
                    if ((pathFollower && !pathFollower.IsFollowingPathOrZoneCentre) || !isInside)
                    {
                        // Before the minimum time, leaving the zone or path falls through to
                        // normal input handling and the sidle continues.
                        if (modeTimer >= minimumTimeBeforeExit)
                        {
                            stateDrivenCharacterBase.ikManager.owningAnimator.SetTrigger(animTriggerActionEnd);
                            newMode = isMovingRight ? eMode.ExitingRight : eMode.ExitingLeft;
                            // This break leaves the switch early, so the exit frame skips input
                            // handling and animateContext stays false, leaving the bools as they
                            // were.
                            break;
                        }
                    }
                    // Left wins when both could match. When neither matches, both bools are
                    // written false while isMovingRight keeps its value.
                    if (InputIntendLeft(input))
                    {
                        animateLeft = true;
                    }
                    else if (InputIntendRight(input))
                    {
                        animateRight = true;
                    }
                    animateContext = true;
                    break;
                case eMode.ExitingRight:
                    // Keeps the right bool held until the animator reaches loco. On the transition
                    // frame both flags are false, so the bools are cleared.
                    if (IsAnimatorIsBackOnMainLoco())
                    {
                        newMode = eMode.Finish;
                    }
                    else
                    {
                        animateRight = true;
                    }
                    animateContext = true;
                    break;
                case eMode.ExitingLeft:
                    // Same as ExitingRight with the left bool held instead.
                    if (IsAnimatorIsBackOnMainLoco())
                    {
                        newMode = eMode.Finish;
                    }
                    else
                    {
                        animateLeft = true;
                    }
                    animateContext = true;
                    break;
                case eMode.Finish:
                    // Finish lasts exactly one update: it clears both triggers so the next sidle
                    // starts clean, then hands back to Ready.
                    stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerActionStart);
                    stateDrivenCharacterBase.ikManager.owningAnimator.ResetTrigger(animTriggerActionEnd);
                    newMode = eMode.Ready;
                    break;
            }

            if (newMode != eMode.None)
            {
                // A transition zeroes the timer and the elapsed time of that frame is dropped. For
                // example, after entering Active the timer reads 0, then grows by elapsed on each
                // later frame.
                mode = newMode;
                modeTimer = 0f;
            }
            else
            {
                modeTimer += elapsed;
            }

            if (animateContext)
            {
                // Written only when a branch asked for it, and always as a pair, so the animator
                // never sees left and right both true.
                stateDrivenCharacterBase.SetBool(animTriggerActionLeft, animateLeft);
                stateDrivenCharacterBase.SetBool(animTriggerActionRight, animateRight);
                if (animateLeft)
                {
                    isMovingRight = false;
                }
                else if (animateRight)
                {
                    isMovingRight = true;
                }
            }
        }

        public override void DoEditorOnlyDebugRender()
        {
            if (HelperEditorSettings.DebugShowAnimationDebug)
            {
            }
        }

        /// <summary>
        /// Produces text naming the current mode only while IsActive; otherwise it returns false
        /// with an empty string.
        /// </summary>
        public override bool GetDebug(out string text)
        {
            if (IsActive)
            {
                text = string.Format(" Sidling[{0}]", mode.ToString(), isMovingRight ? "Right" : "Left");
                return true;
            }
            text = "";
            return false;
        }

        public bool IsActive
        {
            // True in Active and in either exit mode; Ready and Finish count as idle.
            get { return mode != eMode.Ready && mode != eMode.Finish; }
        }

        /// <summary>
        /// Pulls the owner toward the point with the same zone-local x and y but local z of zero.
        /// An owner at zone-local (1, 0, 0.4) heads to (1, 0, 0), moving at most elapsed ×
        /// lerpToPositionRate per call. It does nothing when no zone shape is cached.
        /// </summary>
        private void LerpToPosition(float elapsed)
        {
            if (!zoneShape)
            {
                return;
            }

            // Target is where we are distance from the origin, projected along our proper start position
            Vector3 delta = OwnerPositionTracker.position - zoneShape.transform.position;
            // Rotates the offset into the zone's local frame so that zeroing z removes only the
            // distance along the zone's own forward axis.
            delta = Quaternion.Inverse(zoneShape.transform.rotation) * delta;
            delta.z = 0.0f;

            OwnerPositionTracker.position = Vector3.MoveTowards(
                OwnerPositionTracker.position,
                (zoneShape.transform.rotation * delta) + zoneShape.transform.position,
                elapsed * lerpToPositionRate);
        }

    }
}
