/*
 * Base class for shootable targets. It registers in the TargetBase registry and turns Unity's
 * OnEnable into the virtual OnEnabled hook, so subclasses can reset state each time the component
 * is re-enabled. OnDamage and OnDestroyed are empty hooks for subclasses.
 */
using UnityEngine;

namespace brivatia
{
    public class TargetBase : RegisteredObject
    {
        [Header("If no height specified then only the centre of the object will count as the aim point")]
        public float optionalHeightForAiming = 0;

        public override bool DoRegister(bool register)
        {
            return RegisteredObjectManagerSingleton<TargetBase>.Register(this, register);
        }

        void OnEnable()
        {
            OnEnabled();
        }

        public virtual void OnEnabled()
        {

        }

        public virtual void OnDamage(TargetDamager damager)
        {
        }

        public virtual void OnDestroyed(TargetDamager damager)
        {
        }

    }
}
