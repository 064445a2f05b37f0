/*
 * Turns Unity's trigger and collision messages into public virtual hook methods that do nothing
 * here, so subclasses react by overriding the hooks instead of the message methods.
 */
using UnityEngine;

namespace brivatia
{
    internal class ColliderEventHook : MonoBehaviour
    {
        void OnTriggerExit(Collider other)
        {
            OnTriggerExitHook(other);
        }

        void OnTriggerStay(Collider other)
        {
            OnTriggerStayHook(other);
        }

        void OnTriggerEnter(Collider other)
        {
            OnTriggerEnterHook(other);
        }

        void OnCollisionEnter(Collision colliderInfo)
        {
            OnCollisionEnterHook(colliderInfo);
        }

        void OnCollisionStay(Collision colliderInfo)
        {
            OnCollisionStayHook(colliderInfo);
        }

        void OnCollisionExit(Collision colliderInfo)
        {
            OnCollisionExitHook(colliderInfo);
        }

        /// <summary>
        /// Each message method forwards its argument unchanged to the matching hook, so an override
        /// receives the same Collider or Collision that Unity passed in.
        /// </summary>
        public virtual void OnTriggerEnterHook(Collider other)
        {

        }

        public virtual void OnTriggerStayHook(Collider other)
        {

        }

        public virtual void OnTriggerExitHook(Collider other)
        {

        }

        public virtual void OnCollisionEnterHook(Collision colliderInfo)
        {

        }

        public virtual void OnCollisionStayHook(Collision colliderInfo)
        {

        }

        public virtual void OnCollisionExitHook(Collision colliderInfo)
        {

        }
    }
}
