/*
 * Feeds smoothed movement values into the stalker's Animator each frame and drives a scripted
 * lunge attack. OnStartAttack captures the starting pose and sets a fixed duration from the
 * distance to an end point on the attacker's side, attackEndDistance (scaled) from the target,
 * travelled at a fixed speed. OnAttackUpdate must then be called every frame. It re-aims at the
 * moving target, lerps the owner along the lunge, fires the Attack trigger when close, blends the
 * procedural animation out and turns the attack target to face the stalker. Its return value tells
 * the caller when the attack clip has passed its kill time.
 */
using UnityEngine;

namespace brivatia
{
    public class EntityComponentStalkerAnimator : EntityComponent
    {
        public Animator animator;
        public BaseStalker stalker;
        public EntityComponentSimpleMover mover;

        /// <summary>
        /// Lunge speed in units per second; distanceScale does not scale it.
        /// </summary>
        float speed = 15.0f;
        public float attackEndDistance = 4.6f;
        public float attackAnimationTriggerDistance = 6.0f;
        /// <summary>
        /// Set from the model's scale; the scaled properties multiply the attack and turn distances
        /// and the turn duration by it.
        /// </summary>
        public float distanceScale = 1.0f;
        private float attackEndDistanceScaled => attackEndDistance * distanceScale;
        private float attackAnimationTriggerDistanceScaled => attackAnimationTriggerDistance * distanceScale;
        private float tailAnimBlendDuration = 0.2f;
        private float turnAnimationStartDistance = 10.0f;
        private float turnAnimationMaxDuration = 0.3f;
        private float turnAnimationStartDistanceScaled => turnAnimationStartDistance * distanceScale;
        private float turnAnimationMaxDurationScaled => turnAnimationMaxDuration * distanceScale;
        /// <summary>
        /// Normalized time into the Attack state after which OnAttackUpdate returns true.
        /// </summary>
        private const float attackAnimationKillTime = 0.3f;

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);

            // Banking is the angular velocity about the owner's up axis.
            animator.SetFloat("Velocity", mover.SmoothCurrentVelocity.magnitude);
            animator.SetFloat("Banking", Vector3.Dot(mover.SmoothAngularVelocity, owner.transform.up));
            animator.SetFloat("Acceleration", mover.SmoothCurrentAcceleration);
        }

        public void SetFrozen(bool frozen)
        {
            animator.SetBool("Frozen", frozen);
        }

        float attackTimer;
        Vector3 attackStartPosition;
        Quaternion attackStartRotation;
        float attackDuration;
        float attackAnimationStarted;

        float turnAnimationStarted;
        float turnAnimationDuration;
        Quaternion turnAnimationStartRotation;

        Transform _targetTransform;
        EntityComponentStalkerAttackTarget _attackTarget;
        
        public void OnStartAttack(Transform targetTransform, EntityComponentStalkerAttackTarget attackTarget = null) {
            _targetTransform = targetTransform;
            _attackTarget = attackTarget;
            attackTimer = 0;
            attackStartPosition = OwnerPositionTracker.position;
            attackStartRotation = OwnerPositionTracker.rotation;
            
            var targetPosition = _targetTransform.position;
            var attackDirection = AttackDirection(attackStartPosition, targetPosition);
            var attackEndPosition = AttackEndPosition(targetPosition, attackDirection);
            var distance = (attackEndPosition - attackStartPosition).magnitude;
            // Fixed at attack start: 19.6 units from the target with an end distance of 4.6 gives
            // 15 units, which takes one second at speed 15. It is not recomputed when the target
            // moves.
            attackDuration = distance / speed;

            // -1 means not started yet; OnAttackUpdate checks for a value below zero so each event
            // fires once per attack.
            attackAnimationStarted = -1;
            turnAnimationStarted = -1;
        }

        public void TriggerChargeShot()
        {
            animator.SetTrigger("ChargeShot");
        }

        public void TriggerInstantShot()
        {
            animator.SetTrigger("ChargeInstantShot");
        }

        public bool OnAttackUpdate(float elapsed) {
            bool shouldTriggerPreAttackDuration = false;
            attackTimer += elapsed;
            
            // If attackDuration is zero, the clamp below still sets delta to 1, because
            // attackTimer is already at least zero.
            float delta = attackTimer / attackDuration;
            if (attackTimer >= attackDuration)
            {
                delta = 1;
            }
            
            // Direction and end pose are recomputed from the original start every frame, so the
            // lunge bends to follow a moving target while keeping its fixed duration.
            var targetPosition = _targetTransform.position;
            var attackDirection = AttackDirection(attackStartPosition, targetPosition);
            var attackEndPosition = AttackEndPosition(targetPosition, attackDirection);
            var attackEndRotation = AttackEndRotation(targetPosition, attackDirection);

            // move stalker
            var position = Vector3.Lerp(attackStartPosition, attackEndPosition, delta);
            var rotation = Quaternion.Lerp(attackStartRotation, attackEndRotation, delta);
            owner.MoveToNewPosition(position, false);
            owner.MoveToNewRotation(rotation);

            // if close to target, start attack animation
            var distance = (targetPosition - position).magnitude;
            // Measured from the interpolated position: with the default 6 and scale 1, the trigger
            // fires once the stalker is within 6 units.
            if (attackAnimationStarted < 0 && distance <= attackAnimationTriggerDistanceScaled) {
                animator.SetTrigger("Attack");
                attackAnimationStarted = attackTimer;

                if (_attackTarget != null) {
                    _attackTarget.StartAttackAnimation();
                }
            }

            // process animation blending between procedural and actual animation
            if (attackAnimationStarted >= 0) {
                float animationTimer = attackTimer - attackAnimationStarted;
                // The procedural blend falls from 1 to 0 over 0.2 seconds after the Attack
                // trigger, handing control to the clip.
                float animationDelta = animationTimer / tailAnimBlendDuration;
                animationDelta = Mathf.Min(animationDelta, 1);
                stalker.proceduralAnimationBlend = 1.0f - animationDelta;

                var state = animator.GetCurrentAnimatorStateInfo(0);
                // The layer 0 state must be named Attack; from 30% of the clip onward, every frame
                // returns true.
                if (state.IsName("Attack") && state.normalizedTime > attackAnimationKillTime) {
                    shouldTriggerPreAttackDuration = true;
                }
            }

            // turn the attack target to face the attacker when close enough
            if (_attackTarget != null) {
                var attackTargetOwner = _attackTarget.GetOwner();
                if (turnAnimationStarted < 0 && distance <= turnAnimationStartDistanceScaled) {
                    turnAnimationStarted = attackTimer;
                    // The turn lasts at most the scaled maximum but no longer than the lunge time
                    // left: 0.3 is cut to 0.1 when 0.1 seconds remain.
                    turnAnimationDuration = Mathf.Min(turnAnimationMaxDurationScaled, attackDuration - attackTimer);
                    turnAnimationStartRotation = attackTargetOwner.PositionTracker.rotation;
                }

                if (turnAnimationStarted >= 0) {
                    float animationTimer = attackTimer - turnAnimationStarted;
                    float animationDelta = animationTimer / turnAnimationDuration;
                    // attackDirection points from the target toward the start, so the target turns
                    // to face the stalker.
                    var turnRotation = Quaternion.LookRotation(attackDirection, Vector3.up);
                    // Quaternion.Lerp clamps t to 0..1, so the target holds the final rotation
                    // once the turn is done.
                    var interpolatedRotation = Quaternion.Lerp(turnAnimationStartRotation, turnRotation, animationDelta);
                    attackTargetOwner.MoveToNewRotation(interpolatedRotation);
                }
            }
            
            return shouldTriggerPreAttackDuration;
        }

        Vector3 AttackDirection(Vector3 attackStartPosition, Vector3 targetPosition) {
            // If the start is directly above the target, the flattened vector is zero and
            // normalizes to zero, so the end position equals the target.
            Vector3 direction = attackStartPosition - targetPosition;
            direction.y = 0.0f;
            direction = direction.normalized;

            return direction;
        }

        Vector3 AttackEndPosition(Vector3 targetPosition, Vector3 direction) {
            return targetPosition + direction * attackEndDistanceScaled;
        }

        /// <summary>
        /// Looks back along the direction, so the stalker ends the lunge facing the target.
        /// </summary>
        Quaternion AttackEndRotation(Vector3 targetPosition, Vector3 direction) {
            var back = -direction;
            return Quaternion.LookRotation(back, Vector3.up);
        }
    }
}
