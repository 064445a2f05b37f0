/*
 * Base class for fired entities. SetTarget aims the entity and plays a launch effect. A collision
 * spawns an impact effect, applies damage and requests removal. Anything still alive after
 * maxLifetime seconds is removed. The shown subclasses override SetTarget and OnUpdateStageA and
 * call the base version first.
 */
namespace brivatia
{
    using UnityEngine;

    public class EntityTrajectileBase : EntityBase
    {
        [Header("EntityTrajectileBase")]
        public float maxLifetime = 8.0f;

        public TemporaryObject spawnOnFire;
        public TemporaryObject spawnOnCollision;
        public TargetDamager damager;

        public override void OnUpdateStageA(float elapsed)
        {
            base.OnUpdateStageA(elapsed);
            // Stops if the base update already queued destruction, so the lifetime check cannot
            // request it twice.
            if (IsPendingDestruction())
            {
                return;
            }

            if (age >= maxLifetime)
            {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(this);
            }
        }

        public virtual void SetTarget(Vector3 targetPosition, TargetBase optionalTarget)
        {
            Vector3 deltaTarget = targetPosition - this.transform.position;
            // Points the local forward axis along the line to the target.
            this.transform.rotation = Quaternion.FromToRotation(Vector3.forward, deltaTarget);

            if (spawnOnFire)
            {
                spawnOnFire.Spawn(this.transform.position, this.transform.rotation);
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            this.OnCollided(collision.collider.gameObject);
        }

        protected virtual void OnCollided(GameObject hit)
        {
            if (spawnOnCollision)
            {
                spawnOnCollision.Spawn(this.transform.position, this.transform.rotation);
            }

            if (damager)
            {
                // Looks for TargetBase only on the exact object hit, not on its parents.
                TargetBase target = hit.GetComponent<TargetBase>();
                if (target)
                {
                    target.OnDamage(damager);
                }
            }

            // Destruction is requested on every collision, whether or not anything was damaged.
            AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(this);
        }
    }
}
