/*
 * Charge target that spawns an explosion entity and disables itself. It explodes at once on full
 * intensity, or after a beeping countdown that any partial charge or an approaching player starts.
 * The countdown runs in OnEndUpdate, which the base class calls every ready frame, so once armed
 * it keeps running whatever the charge does later.
 */
using UnityEngine;

namespace brivatia
{
    public class ChargeTargetExplosive : BlueChargeTarget
    {
        [SerializeField]
        private EntityBase chargeExplosion;
        [SerializeField]
        private GameObject beeper;
        [SerializeField]
        private float timeBeforeExplosion = 4;
        [SerializeField]
        private float beepSpeed = 7;

        private float explosionTimer;
        private bool timedExplosion;

        protected override void TriggerPassiveEffect(float proximity, float deltaTime)
        {
        }

        protected override void TriggerActiveEffect(float intensity, float deltaTime)
        {
            if (intensity >= 1)
            {
                Explode();
            }
            else
            {
                // A partial charge only arms the countdown.
                timedExplosion = true;
            }
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            Transform player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
            float dist = Vector3.SqrMagnitude(transform.position - player.position);
            if (dist < maxDistance * maxDistance)
            {
                // This is near 0 at the centre. A value of 0.01 means within a tenth of
                // maxDistance, for example 0.1 units when maxDistance is 1.
                float proximity = dist / (maxDistance * maxDistance);
                timedExplosion = true;
                if (proximity <= 0.01f)
                {
                    Explode();
                }
            }

            if (timedExplosion)
            {
                explosionTimer += deltaTime;
                // Eases the elapsed time. At 0.5 s it gives 1 - 0.25 = 0.75.
                float curvedTimer = 1 - (1 - explosionTimer) * (1 - explosionTimer);
                // The beeper is shown while the sine of the scaled time is positive, so it blinks
                // on and off.
                beeper.SetActive((MathUtils.CheapSin(curvedTimer * beepSpeed) > 0));
                if (explosionTimer >= timeBeforeExplosion)
                {
                    Explode();
                }
            }

        }

        private void Explode()
        {
            AppManagerSomerville.singleton.gameStatus.entityManager.SpawnEntity(chargeExplosion, transform.position, Quaternion.identity);
            // Deactivating the object triggers the base OnDisable, which releases any claim this
            // target holds.
            gameObject.SetActive(false);
        }
    }
}
