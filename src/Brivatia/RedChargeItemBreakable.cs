/*
 * Adds health to a charge item so that enough charging breaks it. Health starts at maxHealth and
 * drops by one each time charging stops. It also drops by one on charging frames whose amplitude
 * reaches damageThreshold, and by the rounded force passed to ApplyForce; those two are limited to
 * one hit per cooldown. At zero or below, Break releases the broken pieces and disables the item.
 */
using UnityEngine;

namespace brivatia
{
    public class RedChargeItemBreakable : RedChargeItem
    {
        [SerializeField] [Tooltip("Signs of wear and tear, indicating the object's health.")] 
        private GameObject[] visibleDamage;
        [SerializeField] [Tooltip("Dust particle effects etc. to show that the object has shattered/broken.")] 
        private GameObject[] brokenBits;
        [Header("Breakable")] [SerializeField] private float damageThreshold = 2;
        [SerializeField] private float coolDownTime = 1.0f;
        [SerializeField] [Tooltip("This number represents this item's fragility (how hard it is to break).")] 
        private int maxHealth = 5;
        
        private float elapsedCoolDownTime;
        private bool canTakeDamage = true;
        private int health;

        private void Start()
        {
            health = maxHealth;
        }

        protected override void Update()
        {
            base.Update();
            // After a hit, damage stays blocked until coolDownTime seconds of frame time have
            // passed, then it is allowed again.
            if (!canTakeDamage)
            {
                if(elapsedCoolDownTime < coolDownTime)
                {
                    elapsedCoolDownTime += Time.deltaTime;
                    return;
                }
                elapsedCoolDownTime = 0;
                canTakeDamage = true;
            }
        }

        protected override void ConductCharge()
        {
            base.ConductCharge();

            if (GetCurrentAmplitude() >= damageThreshold)
            {
                TakeDamage(1);
            }
        }

        public override void ApplyForce(float force)
        {
            // Mathf.RoundToInt rounds halves to even, so a force of 2.5 deals 2 damage and 1.6
            // also deals 2.
            int forceAsInt = Mathf.RoundToInt(force);
            TakeDamage(forceAsInt);
        }
        
        protected override void StopCharging()
        {
            base.StopCharging();
            // This loss ignores the cooldown, so every release costs one health, even right after
            // a hit.
            health--;
            if (health <= 0)
            {
                Break();
            }
        }

        private void TakeDamage(int damage)
        {
            if (canTakeDamage)
            {
                health -= damage;
                canTakeDamage = false;
                
                if (health <= 0)
                {
                    Break();
                }
            }
        }

        private void Break()
        {
            foreach (var geometry in brokenBits)
            {
                // Reparenting keeps the pieces active after this object is disabled, since they
                // are no longer its children.
                geometry.transform.SetParent(transform.parent);
                geometry.SetActive(true);
            }
            gameObject.SetActive(false);
        }
    }
}
