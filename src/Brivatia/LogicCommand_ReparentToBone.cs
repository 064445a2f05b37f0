using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Reparents targets to a resolved object, or to one of its skeleton bones when m_Bone is set.
	/// </summary>
	public class LogicCommand_ReparentToBone : LogicCommand_Action
	{
		public Object[] targets;
		[Tooltip("Leave null to unparent")]public Object newParentObject;
		public BipedSkeletonDefinition.eBone m_Bone;
		public bool setLocalOffset;
		[ConditionalHide("setLocalOffset")] public Vector3 localPosOffset;
		[ConditionalHide("setLocalOffset")] public Vector3 localRotEulerOffset;

		private Transform newParent;
		private Transform[] transforms;

		public override bool DoneExecuting()
		{
			// The parent resolves again on every call, unlike the targets, which are cached.
			newParent = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(newParentObject, false);

			//Find the new parent bone from the unity object
			if (m_Bone != BipedSkeletonDefinition.eBone.None && newParent)
			{
				//Convert the GameObject to a transform to get the moving parts.
				BipedSkeletonRuntimeInstance ParentSkeletonInstance = newParent.gameObject.GetComponentInChildren<BipedSkeletonRuntimeInstance>();

				//Convert the description to the newParent
				newParent = TryBoneLookUp(ParentSkeletonInstance, m_Bone);
			}

			// With the parent left null the targets are unparented; if a set parent or bone cannot
			// be resolved, nothing moves. The command still completes.
			if (newParent != null || newParentObject == null)
			{
				int targetsCount = targets.Length;

				if (transforms == null)
				{
					transforms = new Transform[targetsCount];
					for (int i = 0; i < targetsCount; i++)
					{
						transforms[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targets[i], false);
					}
				}

				// Offsets are applied after reparenting, so they are relative to the new parent or
				// bone.
				for (int i = 0; i < targetsCount; i++)
				{
					if (!transforms[i]) continue;
					transforms[i].parent = newParent;

					if (setLocalOffset)
					{
						transforms[i].localPosition = localPosOffset;
						transforms[i].localRotation = Quaternion.Euler(localRotEulerOffset);
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns null when there is no skeleton instance or the bone is missing. That turns the
		/// whole command into a no-op.
		/// </summary>
		private Transform TryBoneLookUp(BipedSkeletonRuntimeInstance instance, BipedSkeletonDefinition.eBone bone)
		{
			if (instance)
			{
				GameObject boneGO = instance.GetBone(bone, false);

				if (boneGO)
				{
					return boneGO.transform;
				}
			}

			return null;
		}

		public override string DebugTextInfo()
		{
			string debugText = "";

			// newParent is only set after DoneExecuting runs, so before play the text always reads
			// "Unparent".
			if (newParent)	debugText += "Reparent ";
			else	debugText += "Unparent ";
			if (targets != null && targets.Length > 0) debugText += ListObjectNames(targets, " and ");
			if (newParent)	debugText += $" under <color=yellow>{newParent.name}</color>";
			return debugText;
		}
	}
}
