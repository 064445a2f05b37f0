/*
 * A wall that breaks by swapping one GameObject for another and turning off its collider, either
 * from any damage or from an impact at least breakVelocity fast.
 */
using UnityEngine;

namespace brivatia {
    public class BreakableWall : TargetBase
    {
        [SerializeField] GameObject disableOnBreak = default;
        [SerializeField] GameObject enableOnBreak = default;
        [SerializeField] Collider mainCollider = default;
        [SerializeField] float breakVelocity = 2f;
        public float speedReduction = 0.5f;

        public bool TryBreaking(float velocity)
        {
            // Sign is ignored: with breakVelocity 2, a velocity of -2.5 breaks the wall and 1.9
            // does not; a disabled component never breaks.
            if (enabled && Mathf.Abs(velocity) >= breakVelocity)
            {
                OnDestroyed(null);
                return true;
            }
            return false;
        }

        public override void OnDamage(TargetDamager damager)
        {
            OnDestroyed(damager);
        }

        public override void OnDestroyed(TargetDamager damager)
        {
            disableOnBreak.SetActive(false);
            enableOnBreak.SetActive(true);
            mainCollider.enabled = false;
        }

    }
}
