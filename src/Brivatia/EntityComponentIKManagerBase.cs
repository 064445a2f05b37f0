/*
 * Sets up inverse kinematics for an entity. When the owner initialises, it initialises the biped
 * skeleton under the animator's transform and, if the skeleton definition asks for it, rebinds
 * each AimIK found in children to the defined bone chain and weights. Look-at queries and look
 * targets are forwarded to an EntityComponentLookAt, which is found on the owner if none was
 * assigned, with fallbacks when it is absent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RootMotion.FinalIK;

namespace brivatia
{
    public class EntityComponentIKManagerBase : EntityComponent
    {
        public Rigidbody owningRigidbody;

        public Animator owningAnimator;

        [Header("Skeleton Definition")]
        public BipedSkeletonRuntimeInstance bipedSkeletonInstance;

        protected GameObject ForceOverrideLookTargetObject { get; set; }
        public Transform MyLookAtMeTransform {  get; set; }
        /// <summary>
        /// Stores the target locally and pushes it into lookAt when one exists; a lookAt found
        /// later in OnOwnerInitialised does not receive a target set before then, so call order
        /// matters.
        /// </summary>
        public void SetForceOverrideLookTargetObject(GameObject target)
        {
            ForceOverrideLookTargetObject = target;
            if (lookAt)
            {
                lookAt.ForceOverrideLookTargetObject = target;
            }
        }

        public EntityComponentLookAt lookAt;

        /// <summary>
        /// Without a lookAt component this reports the world origin facing +Z, so callers still get
        /// defined out values.
        /// </summary>
        public virtual void GetLookSensorTransform(out Vector3 position, out Vector3 forward)
        {
            if (lookAt)
            {
                lookAt.GetLookSensorTransform(true, 
                    out position, 
                    out forward);
                return;
            }

            position = Vector3.zero;
            forward = Vector3.forward;
        }

        public virtual void SetFromLookTargetPOI(POIBase lookTargetPOI, float lookTargetAmount)
        {
            if (lookAt)
            {
                lookAt.SetFromLookTargetPOI(lookTargetPOI, lookTargetAmount);
            }
        }

        /// <summary>
        /// Skeleton and AimIK setup run only when both bipedSkeletonInstance and owningAnimator are
        /// assigned, while the lookAt lookup runs regardless.
        /// </summary>
        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            if (bipedSkeletonInstance && owningAnimator)
            {
                {
                    bipedSkeletonInstance.OnInitialise(_parent: owningAnimator.transform);
                }

                var aimRigs = GetComponentsInChildren<AimIK>();

                foreach (var aimRig in aimRigs)
                {
                    if (bipedSkeletonInstance.definition.setUpAimIK)
                    {
                        RebuildAimIK(
                            aimIK: aimRig,
                            instance: bipedSkeletonInstance,
                            _aimBoneChain: bipedSkeletonInstance.definition.aimBoneChain,
                            _aimBoneChainWeights: bipedSkeletonInstance.definition.aimBoneChainWeights,
                            aimBone: bipedSkeletonInstance.definition.aimThisBone
                        );
                    }
                }
            }

            if(lookAt == null)
                lookAt = owner.GetEntityComponent<EntityComponentLookAt>(); 
        }

        /// <summary>
        /// Returns false without touching the solver when the chain and weight lists differ in
        /// length. Passing eBone.None as aimBone selects the chain's last bone as the solver's aim
        /// transform, so for a chain A, B, C it aims from C.
        /// </summary>
        public static bool RebuildAimIK(
            AimIK  aimIK,
            BipedSkeletonRuntimeInstance instance,
            List<BipedSkeletonDefinition.eBone> _aimBoneChain,
            List<float> _aimBoneChainWeights,
            BipedSkeletonDefinition.eBone aimBone)
        {
            if ((_aimBoneChain.Count != _aimBoneChainWeights.Count))
            {
                return false;
            }

            if (aimBone == BipedSkeletonDefinition.eBone.None)
            {
                aimBone = _aimBoneChain[_aimBoneChain.Count - 1];
            }

            var transform = instance.GetBone(aimBone).transform;
            aimIK.solver.transform = transform;

            // The bone array is replaced before it is filled, so if a bone lookup returns null
            // partway through, the method returns false with only the earlier slots set and the
            // solver transform already changed.
            aimIK.solver.bones = new IKSolver.Bone[_aimBoneChain.Count];

            for (int i = 0; i < _aimBoneChain.Count; i++)
            {
                GameObject bone = instance.GetBone(_aimBoneChain[i]);

                if (bone)
                {
                    // Each solver bone pairs a skeleton transform with the weight at the same
                    // index, which is why the counts must match.
                    aimIK.solver.bones[i] =
                        new IKSolver.Bone(bone.transform, _aimBoneChainWeights[i]);
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

    }
}
