/*
 * Logic action that copies its attach flag, timeline flag and target transform onto a
 * SimpleAttachment and finishes at once; targetTransform is copied even when attach is false.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_AttachAnimatedEntity : LogicCommand_Action
	{
		public SimpleAttachment entity;
		public bool attach = true;
		public bool enableInTimeline;
		[ConditionalHide("attach", 0)] public Transform targetTransform;


		public override bool DoneExecuting()
		{
			if (entity != null)
			{
				entity.targetTransform = targetTransform;
				entity.attach = attach;
				entity.enableInTimeline = enableInTimeline;
			}

			return true;
		}
	}
}
