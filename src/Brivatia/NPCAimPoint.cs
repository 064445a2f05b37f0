/*
 * Makes an entity's aim item aim at this transform while it is in front of the entity (unless
 * backward aim is allowed) and within maxDistance horizontally; otherwise this transform is
 * removed as its target.
 */
using UnityEngine;

namespace brivatia
{
    public class NPCAimPoint : MonoBehaviour
    {
        [SerializeField]
        private EntityReference entityRef;

        [SerializeField]
        private bool allowBackwardAim;

        [SerializeField]
        private float maxDistance = 3f;
        
        private Transform my;
        private Transform entityTransform;
        private EntityComponentAimItem aimItem;
        
        /// <summary>
        /// Runs on the first ready frame and again on later frames while no aim item has been
        /// found.
        /// </summary>
        private void Initialize()
        {
            my = transform;
            EntityBase entity = entityRef;
            entityTransform = entity.transform;
            aimItem = entity.GetEntityComponent<EntityComponentAimItem>();
        }

        private void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;
                            
            if (!aimItem)
                Initialize();

            // A positive dot means this point lies in the half-space in front of the entity.
            if (allowBackwardAim || Vector3.Dot(entityTransform.forward, my.position - entityTransform.position) > 0)
            {
                // Height is ignored. Example: maxDistance 3 and offset (2,5,2) flatten to (2,0,2),
                // whose sqrMagnitude is 8 ≤ 9, so the entity aims.
                if (Vector3.ProjectOnPlane(my.position - entityTransform.position, Vector3.up).sqrMagnitude <= maxDistance * maxDistance)
                {
                    aimItem.AimTowardsTarget(my);
                }
                else
                {
                    aimItem.RemoveAimTarget(my);
                }
            }
            else
            {
                aimItem.RemoveAimTarget(my);
            }
        }
    }
}
