/*
 * Moves each resolved target under newParent, or to the scene root when newParent is null, and
 * completes on the same call.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_Reparent : LogicCommand_Action
	{
		public Object[] targets;
		[Tooltip("Leave null to unparent")]public Transform newParent;

		/// <summary>
		/// Resolved on the first run and cached. Later runs reuse the cache even if targets
		/// changes.
		/// </summary>
		private Transform[] transforms;

		public override bool DoneExecuting()
		{
			// targets must be non-null. Its length drives both the resolve loop and the reparent
			// loop.
			int targetsCount = targets.Length;

			if (transforms == null)
			{
				transforms = new Transform[targetsCount];
				for (int i = 0; i < targetsCount; i++)
				{
					transforms[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targets[i], false);
				}
			}

			for (int i = 0; i < targetsCount; i++)
			{
				// Any target that failed to resolve is skipped. Assigning to parent keeps
				// world position, because it does not pass worldPositionStays false.
				if (transforms[i]) transforms[i].parent = newParent;
			}
			return true;
		}

		public override string DebugTextInfo()
		{
			string debugText = "";

			// The verb follows newParent, and the " under" clause is added only when a parent is
			// set.
			if (newParent)	debugText += "Reparent ";
			else	debugText += "Unparent ";
			if (targets != null && targets.Length > 0) debugText += ListObjectNames(targets, " and ");
			if (newParent)	debugText += $" under <color=yellow>{newParent.name}</color>";
			return debugText;
		}
	}
}
