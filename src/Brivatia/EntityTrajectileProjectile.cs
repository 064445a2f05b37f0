/*
 * Rigidbody projectile launched by a single impulse toward the target. When isHoming is set, it
 * also turns toward a tracked TargetBase and pushes that way on every update.
 */
namespace brivatia
{
    using UnityEngine;

    public class EntityTrajectileProjectile : EntityTrajectileBase
    {
        [Header("EntityTrajectileProjectile")]
        public float force = 100;

        public bool isHoming = false;
        public float homingForce = 10.0f;
        private TargetBase target;

        public override void SetTarget(Vector3 targetPosition, TargetBase optionalTarget)
        {
            base.SetTarget(targetPosition, optionalTarget);

            var dir = targetPosition - this.transform.position;
            // The launch impulse uses the unit direction, so the distance to the target does not
            // change launch speed.
            this.rigidBody.AddForce(dir.normalized * force, ForceMode.Impulse);
            target = optionalTarget;
        }

        public override void OnUpdateStageA(float elapsed)
        {
            base.OnUpdateStageA(elapsed);
            if (IsPendingDestruction())
            {
                return;
            }

            if (isHoming)
            {
                Vector3 desiredDirection = this.transform.forward;
                // Without a live, enabled target the projectile keeps facing its current forward
                // and still accelerates that way.
                if (target != null && target.enabled)
                {
                    desiredDirection = target.transform.position - this.transform.position;
                }

                this.transform.rotation = Quaternion.FromToRotation(Vector3.forward, desiredDirection);
                // The homing impulse is scaled by frame time, making homingForce a per-second push
                // added on top of the existing velocity.
                this.rigidBody.AddForce(desiredDirection.normalized * homingForce * elapsed, ForceMode.Impulse);
            }
        }
    }
}
