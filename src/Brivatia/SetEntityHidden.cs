/*
 * Applies a hidden state to an entity when enabled and, if inverseOnDisable is set, the opposite
 * state when disabled. Entity updates are switched off whenever the applied state is hidden and
 * disableWhenHidden is on.
 */
using UnityEngine;

namespace brivatia
{
    public class SetEntityHidden : MonoBehaviour
    {
        [SerializeField] bool hidden = true;
        [SerializeField] bool disableWhenHidden = true;
        [SerializeField] Object entity;
        [SerializeField] bool inverseOnDisable;

        EntityBase cache;
        /// <summary>
        /// Resolved on first use and cached once found.
        /// </summary>
        EntityBase Entity =>
            cache ?? (cache = entity.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>());


        void OnEnable()
        {
            if (Entity == null)
                return;
            Entity.disableEntityUpdate = hidden && disableWhenHidden;
            Entity.SetHidden(hidden);
        }

        void OnDisable()
        {
            if (Entity == null)
                return;
            if (inverseOnDisable)
            {
                Entity.SetHidden(!hidden);
                // With hidden true, this shows the entity and leaves its updates enabled,
                // mirroring what OnEnable set.
                Entity.disableEntityUpdate = !hidden && disableWhenHidden;
            }
        }
    }
}
