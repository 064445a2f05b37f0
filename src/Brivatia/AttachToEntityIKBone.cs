/*
 * Makes this object follow one bone of an entity's biped skeleton. Update resolves the entity and
 * bone until found, OnEnable clears the result so it is resolved again, and LateUpdate copies the
 * bone's position, rotation and local scale.
 */
using System;
using Brivatia;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// The high execution order runs these callbacks after scripts with a lower order, so the copy
    /// sees the bone after their LateUpdate changes.
    /// </summary>
    [DefaultExecutionOrder(11000)]
    public class AttachToEntityIKBone : MonoBehaviour
    {
        public BipedSkeletonDefinition.eBone bone = BipedSkeletonDefinition.eBone.Head;
        public UnityEngine.Object _entity = null;
        private BipedSkeletonRuntimeInstance skeleton;
        private GameObject targetObject = null;

        void Update()
        {
            if (targetObject != null)
            {
                return;
            }

            var entity = _entity.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>();
            if (entity)
            {
                skeleton = entity.GetEntityComponent<EntityComponentIKManagerBase>().bipedSkeletonInstance;
                if (skeleton)
                {
                    targetObject = skeleton.GetBone(bone);
                }
            }
        }

        private void OnEnable()
        {
            targetObject = null;
        }

        void LateUpdate()
        {
            if (targetObject)
            {
                Transform bone = targetObject.transform;
                transform.position = bone.position;
                transform.rotation = bone.rotation;
                transform.localScale = bone.localScale;
            }
        }
    }

}
