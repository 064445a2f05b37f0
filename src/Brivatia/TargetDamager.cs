/*
 * Supplies the damage one hit deals; subclasses can override GetDamage.
 */
using UnityEngine;

namespace brivatia
{
    public class TargetDamager : MonoBehaviour
    {
        public float hitDamage = 1.0f;

        public virtual float GetDamage()
        {
            return hitDamage;
        }
    }
}
