/*
 * A target that accumulates damage until it reaches hitStrength, then swaps its visuals, spawns an
 * effect and, by default, disables itself. OnEnabled resets the damage and the visuals, so
 * re-enabling returns it to its undamaged state.
 */
using UnityEngine;

namespace brivatia
{
    public class TargetShootable : TargetBase
    {
        public GameObject hideOnDestroyed;
        public GameObject enableOnDestroyed;

        public float hitStrength = 1.0f;

        /// <summary>
        /// Disabling stops only the component; OnDamage is a plain method call, so it can still run
        /// afterwards.
        /// </summary>
        public bool disableTargetAfterDestroyed = true;

        public TemporaryObject spawnOnCollision;
        public TemporaryObject spawnOnDestroyed;

        public Transform spawnParent;

        float damageSustained;

        public override void OnEnabled()
        {
            base.OnEnabled();

            damageSustained = 0;

            if (hideOnDestroyed)
            {
                hideOnDestroyed.SetActive(true);
            }

            if (enableOnDestroyed)
            {
                enableOnDestroyed.SetActive(false);
            }
        }

        public override void OnDestroyed(TargetDamager damager)
        {
            if (disableTargetAfterDestroyed)
                enabled = false;

            if (hideOnDestroyed)
            {
                hideOnDestroyed.SetActive(false);
            }

            if (enableOnDestroyed)
            {
                enableOnDestroyed.SetActive(true);
            }

            if (spawnOnDestroyed)
            {
                spawnOnDestroyed.Spawn(transform.position, Quaternion.identity,spawnParent);
            }
        }

        public override void OnDamage(TargetDamager damager)
        {
            base.OnDamage(damager);

            // Hits are ignored once the damage has reached hitStrength.
            if(damageSustained >= hitStrength)
            {
                return;
            }

            // Example: hitStrength 1 and 0.4 damage per hit give 0.4, 0.8 and then 1.2, so the
            // target is destroyed on the third hit; the overshoot is kept.
            damageSustained += damager.GetDamage();

            // Spawns once per counted hit, including the hit that destroys the target.
            if (spawnOnCollision)
                spawnOnCollision.Spawn(transform.position, Quaternion.identity,spawnParent);

            if (damageSustained >= hitStrength)
                OnDestroyed(damager);
        }
    }
}
