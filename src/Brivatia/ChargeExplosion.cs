/*
 * On spawn, applies its damager to each TargetBase and instantly charges each BlueChargeTarget
 * found on colliders within radius on the chosen layers; then it sums lifetime on stage-A updates
 * and asks the entity manager to destroy it at timeBeforeDeletion.
 */
using UnityEngine;
using AK.Wwise;

namespace brivatia
{
    public class ChargeExplosion : EntityBase
    {
        [Header("Explosion")]
        public float radius = 4f;
        [SerializeField] float timeBeforeDeletion = 3f;
        [SerializeField] TargetDamager damager = null;
        [SerializeField] UnityEngine.LayerMask layerMask;

        public override void OnSpawned(bool wantHidden)
        {
            base.OnSpawned(wantHidden);

            var transform = this.gameObject.transform;
            var position = transform.position;
            // OverlapSphere returns one entry per collider, so an object with several colliders in
            // range is damaged or charged once per collider.
            var colliders = Physics.OverlapSphere(position, this.radius, layerMask);
            var numColliders = colliders.Length;

            for(int i = 0; i < numColliders; i ++)
            {
                var collider = colliders[i];
                var cTransform = collider.transform;
                var target = cTransform.GetComponent< TargetBase>();
                if(target)
                {
                    target.OnDamage(this.damager);
                }

                var blueChargeTarget = cTransform.GetComponent<BlueChargeTarget>();
                if(blueChargeTarget)
                {
                    blueChargeTarget.InstantCharge();
                }
            }
        }

        /// <summary>
        /// Seconds since spawn; e.g. with the default 3 s and 0.5 s updates, destruction is first
        /// requested on the sixth update.
        /// </summary>
        float lifeTime = 0f;
        public override void OnUpdateStageA(float elapsed)
        {
            base.OnUpdateStageA(elapsed);

            lifeTime += elapsed;
            if (lifeTime >= timeBeforeDeletion)
            {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(this);
            }
        }
    }
}
