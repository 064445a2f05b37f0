/*
 * Parents a resolved object under a bone of an entity's biped skeleton, or under the entity's
 * position tracker when the entity has no biped IK manager. It then optionally applies a local
 * position and rotation. This runs once per enable: it waits until the execution mode allows it
 * and both references resolve, then sets done so later frames do nothing.
 */
using UnityEngine;

namespace brivatia
{
    public class AttachToEntityBone : MonoBehaviour
    {
        public AppManagerSomerville.eExecuteMode mode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;
        [SerializeField] Object _toAttach;
        public Object _entity;

        [SerializeField] BipedSkeletonDefinition.eBone bone = BipedSkeletonDefinition.eBone.Head;
        
        [SpaceAttribute, SerializeField] bool setLocalPosition;
        [SerializeField, ConditionalHide("setLocalPosition")] Vector3 localPosition;
        [SerializeField] bool setLocalEuler;
        [SerializeField, ConditionalHide("setLocalEuler")] Vector3 localEuler;

        /// <summary>
        /// Set only after a successful attach. OnEnable clears it, so disabling and re-enabling
        /// attaches again.
        /// </summary>
        bool done;

        // Update is called once per frame
        void Update()
        {
            if (done || !AppManagerSomerville.CanExecute(mode))
                return;

            var entity = _entity.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>();
            var other = _toAttach.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
            // When either reference has not resolved yet, the next frame retries, because done
            // stays false.
            if (!entity || !other)
                return;
            
            // The null-conditional yields null when the entity has no biped IK manager, which
            // sends control to the position tracker branch below.
            var player = entity.GetEntityComponent<EntityComponentIKManagerBiped>()?.bipedSkeletonInstance;
            if (player)
            {
                other.SetParent(player.GetBone(bone).transform);
            }
            else
            {
                // Attach to EntityJohn's PositionTracker
                other.SetParent(entity.PositionTracker);
            }

            // The local offsets are applied after SetParent, so they are relative to the new
            // parent.
            if (setLocalPosition)
            {
                other.localPosition = localPosition;
            }

            if (setLocalEuler)
            {
                other.localRotation = Quaternion.Euler(localEuler);
            }

            done = true;
        }

        void OnEnable()
        {
            done = false;
        }
    }
}
