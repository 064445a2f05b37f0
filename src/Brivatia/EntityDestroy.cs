/*
 * Each frame tries to resolve entity to an EntityBase and, once one is found, requests its
 * destruction and disables itself, so the request is made once.
 */
using UnityEngine;


namespace brivatia {
    public class EntityDestroy : MonoBehaviour {
        public Object entity;

        private void Update() {
            EntityBase ent = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(entity, false);
            if (ent) {
                AppManagerSomerville.singleton.gameStatus.entityManager.RequestDestroyEntity(ent);
                enabled = false;
            }
        }
    }
}
