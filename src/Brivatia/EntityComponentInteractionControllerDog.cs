/*
 * Carries items at the configured overrideCarry bone, the jaw by default, instead of the requested
 * bone, and reports that bone's world pose as an override carry position. Both overrides fall back
 * to the base behaviour when there is no skeleton or the bone is missing.
 */
using UnityEngine;

namespace brivatia;

public class EntityComponentInteractionControllerDog : EntityComponentInteractionController
{
	public BipedSkeletonDefinition.eBone overrideCarry = BipedSkeletonDefinition.eBone.Jaw;

	public override GameObject GetCarryParent(BipedSkeletonDefinition.eBone optionalBone)
	{
		if (bipedSkeletonRuntimeInstance)
		{
			GameObject bone = bipedSkeletonRuntimeInstance.GetBone(overrideCarry);
			if (bone)
			{
				return bone;
			}
		}
		return base.GetCarryParent(optionalBone);
	}

	public override bool HasOverrideCarryPosition(out Vector3 worldPosition, out Quaternion worldRotation)
	{
		if (bipedSkeletonRuntimeInstance)
		{
			GameObject bone = bipedSkeletonRuntimeInstance.GetBone(overrideCarry);
			if (bone)
			{
				worldPosition = bone.transform.position;
				worldRotation = bone.transform.rotation;
				return true;
			}
		}
		return base.HasOverrideCarryPosition(out worldPosition, out worldRotation);
	}
}
