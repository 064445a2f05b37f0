/*
 * Damages every TargetBase within radius once, at spawn, then removes itself after
 * timeBeforeDeletion seconds.
 */
namespace brivatia
{
    using UnityEngine;

    public class Explosion : EntityBase
    {
        [SerializeField]
        private TargetDamager damager;

        [SerializeField]
        private LayerMask layerMask;

        /// <summary>
        /// Seconds since spawn, counted separately from the base age.
        /// </summary>
        private float lifeTime;

        [SerializeField]
        private float timeBeforeDeletion = 3;

        [Header("Explosion")]
        public float radius = 4;

        public override void OnSpawned(bool wantHidden)
        {
            base.OnSpawned(wantHidden);
            // Only colliders on layerMask count, and TargetBase must be on the collider's own
            // object.
            Collider[] nearbyTargets = Physics.OverlapSphere(this.transform.position, this.radius, this.layerMask);
            foreach (Collider nearby in nearbyTargets)
            {
                TargetBase target = nearby.GetComponent<TargetBase>();
                if (target)
                {
                    target.OnDamage(this.damager);
                }
            }
        }

        public override void OnUpdateStageA(float elapsed)
        {
            base.OnUpdateStageA(elapsed);
            lifeTime += elapsed;
            // With the default of 3, the entity is removed on the first update at or past three
            // seconds.
            if (lifeTime >= timeBeforeDeletion)
            {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(this);
            }
        }
    }
}
