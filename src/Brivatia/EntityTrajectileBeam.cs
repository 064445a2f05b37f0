/*
 * Hitscan beam. SetTarget casts one ray at fire time, damages what it hits at once and spawns the
 * impact effect. After that, the line's start sweeps toward the end point. The sweep time becomes
 * the lifetime, so the base class removes the entity as soon as the trace finishes.
 */
namespace brivatia
{
    using UnityEngine;

    public class EntityTrajectileBeam : EntityTrajectileBase
    {
        [Header("EntityTrajectileBeam")]
        public LayerMask rayCastMask;

        public float rayCastDistance = 128f;
        public float traceSpeed = 100f;

        private float traceLifetime = 0.0f;
        public LineRenderer beamEffect;

        private Vector3 start;
        private Vector3 end;

        public override void SetTarget(Vector3 targetPosition, TargetBase optionalTarget)
        {
            base.SetTarget(targetPosition, optionalTarget);

            start = transform.position;
            end = targetPosition;

            Vector3 aim = end - start;
            Ray ray = new Ray(this.transform.position, aim);

            RaycastHit hitInfo;
            TargetBase hitTarget = null;
            // The ray is limited by rayCastDistance, not by the distance to targetPosition, so it
            // can stop short of or beyond the requested point.
            if (Physics.Raycast(ray, out hitInfo, rayCastDistance, rayCastMask.value))
            {
                end = hitInfo.point;
                // The TargetBase may sit on any parent of the hit collider.
                hitTarget = hitInfo.collider.GetComponentInParent<TargetBase>();
            }
            else
            {
                // On a miss, the end is placed rayCastDistance along the aim direction.
                end = rayCastDistance * aim.normalized + start;
            }

            this.transform.rotation = Quaternion.FromToRotation(Vector3.forward, end - start);

            // Trace time is length over traceSpeed: a 50-unit beam at 100 per second lasts 0.5 s,
            // and maxLifetime is set to match.
            traceLifetime = (end - start).magnitude / traceSpeed;
            this.maxLifetime = traceLifetime;

            if (hitTarget)
            {
                // Damage uses the TargetDamager found among the children, not the inherited
                // damager field.
                var hitbox = GetComponentInChildren<TargetDamager>();
                if (hitbox)
                {
                    // Damage is dealt instantly to the target the ray actually hit.
                    hitTarget.OnDamage(hitbox);
                }
            }

            this.UpdateVisuals(0.0f);

            if (spawnOnCollision)
            {
                spawnOnCollision.Spawn(end, this.transform.rotation);
            }
        }

        public override void OnUpdateStageA(float elapsed)
        {
            base.OnUpdateStageA(elapsed);
            if (IsPendingDestruction())
            {
                return;
            }

            this.UpdateVisuals(elapsed);
        }

        private void UpdateVisuals(float elapsed)
        {
            if (beamEffect)
            {
                // Hides the line once the trace is done; removal itself waits for the base
                // lifetime check.
                if (age >= traceLifetime)
                {
                    beamEffect.enabled = false;
                    return;
                }

                // The start point moves linearly toward the fixed end; at age 0.25 of a 0.5 s
                // trace it sits halfway.
                beamEffect.SetPositions(new Vector3[] { (end - start) * age / this.traceLifetime + start, end });
            }
        }
    }
}
