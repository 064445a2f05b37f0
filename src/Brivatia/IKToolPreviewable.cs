/*
 * Editor helper that makes sure a GameObject carries this component and records which pose prefabs
 * and parent transform the pose editor should use. It runs in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
	[ExecuteInEditMode]
	public class IKToolPreviewable : MonoBehaviour
	{
		[Header("This is an automatically added component that tells the Ik Pose editor how to function")]
		public IKPoseBase[] editingPosePrefabs;
		public Transform poseParentTransform;

		/// <summary>
		/// Null or destroyed poses are skipped.
		/// </summary>
		public static void HelperTryAddPose(List<IKPoseBase> poses, IKPoseBase pose)
		{
			if (pose)
				poses.Add(pose);
		}

		public static void MakePreviewable(GameObject target, IKPoseBase editingPosePrefab, Transform poseParentTransform )
		{

			IKToolPreviewable comp = target.GetComponent<IKToolPreviewable>();
			if (comp == null)
			{
				comp = target.AddComponent<IKToolPreviewable>();
			}
			if (comp)
			{
				// The single prefab is filled in only when nothing is set yet, so an existing list
				// is kept.
				if ((comp.editingPosePrefabs == null) ||  (comp.editingPosePrefabs.Length == 0))
				{
					comp.editingPosePrefabs = new IKPoseBase[1];
					comp.editingPosePrefabs[0] = editingPosePrefab;
				}
				if (comp.poseParentTransform == null)
				{
					comp.poseParentTransform = poseParentTransform;
				}
			}
		}
		public static void MakePreviewable(GameObject target, IKPoseBase[] editingPosePrefabs, Transform poseParentTransform = null)
		{

			IKToolPreviewable comp = target.GetComponent<IKToolPreviewable>();
			if (comp == null)
			{
				comp = target.AddComponent<IKToolPreviewable>();
			}
			if (comp)
			{
				// Unlike the single-pose overload, this replaces any differing array, while the
				// parent transform is still filled in only when it is empty.
				if (comp.editingPosePrefabs != editingPosePrefabs)
				{
					comp.editingPosePrefabs = editingPosePrefabs;
				}
				if (comp.poseParentTransform == null)
				{
					comp.poseParentTransform = poseParentTransform;
				}
			}
		}
	}
}
