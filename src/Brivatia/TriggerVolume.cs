/*
 * Fires trigger components when a collider enters or leaves this trigger volume, as set by action.
 * Colliders can be filtered by an asset tag ID on the rigidbody's EntityOwner or by a
 * NamedReferenceInstance on the rigidbody. Matching either filter is enough, and with no filter
 * set, any collider passes while the game is ready.
 */
using UnityEngine;

namespace brivatia
{
    public class TriggerVolume : TriggerBase
    {
        public enum eAction
        {
            OnTargetEnters,
            OnTargetExits,
            OnTargetEnterOrExit,
        };

        [Header("If detecting an entity you need to ensure an EntityOwner has been added to the entity you wish to monitor")]
        public AssetTagID onlyTriggerOnId;
        public NamedReference namedReference;

        [Header("When to trigger")]
        public eAction action = eAction.OnTargetEnters;

        bool IsValidCollider(Collider other)
        {
            bool isValid = false;

            // With a filter set, the collider needs an attached rigidbody, because the components
            // are read from it.
            if (onlyTriggerOnId)
            {
                EntityOwner entOwn = other.attachedRigidbody.GetComponent<EntityOwner>();
                if(entOwn && entOwn.owner.assetTagID == onlyTriggerOnId)
                {
                    isValid = true;
                }
            }

            if (namedReference)
            {
                NamedReferenceInstance entOwn = other.attachedRigidbody.GetComponent<NamedReferenceInstance>();
                if (entOwn && entOwn.namedReference == namedReference)
                {
                    isValid = true;
                }
            }

            // Acts as a rejection only when a filter is set and neither filter matched.
            if(isValid == false)
            if(onlyTriggerOnId || namedReference)
            {
                return false;
            }

            // Checked last, so even unfiltered colliders are rejected before the game is ready.
            if (AppManagerSomerville.IsGameReady == false)
                return false;

            return true;
        }

        void OnTriggerEnter(Collider other)
        {
            if(action == eAction.OnTargetEnterOrExit || action == eAction.OnTargetEnters)
                if (IsValidCollider(other))
                {
                    DoTriggerComponents();
                }
        }

        void OnTriggerExit(Collider other)
        {
            if (action == eAction.OnTargetEnterOrExit || action == eAction.OnTargetExits)
                if (IsValidCollider(other))
                {
                    DoTriggerComponents();
                }
        }
    }
}
