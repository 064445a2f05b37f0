/*
 * Scripted logic step that enables or disables one Obi particle attachment on a resolved object,
 * and completes once the object resolves.
 */
using UnityEngine;
using Obi;

namespace brivatia {
	public class LogicCommand_SetRopeAttachment : LogicCommand_Condition {
		public enum eAction {
			ReleaseAttachment,
			SetAttachment
		}

		public Object target;
		public eAction action;
		[Header("If there are several attachments specify which to use - otherwise the last attachment is used")] public int attachmentIndex = -1;

		public override bool DoneExecuting() {
			var transform = target.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
			if(transform) {
				ObiParticleAttachment attachment = null;

				var attachments = transform.gameObject.GetComponents<ObiParticleAttachment>();
				if(attachments.Length > 0) {
					// An index out of range, including the default of -1, falls back to the last
					// attachment. For example, with 3 attachments, index 5 picks index 2.
					var finalAttachmentIndex = attachmentIndex >= 0 && attachmentIndex < attachments.Length ? attachmentIndex : attachments.Length - 1;

					attachment = attachments[finalAttachmentIndex];
					if(attachment) {
						// SetAttachment enables the attachment and ReleaseAttachment disables it.
						attachment.enabled = action == eAction.SetAttachment;
					}
				}

				// Completes even when the object has no attachments; only a failed resolve reports
				// not done.
				return true;
			}

			return false;
		}

		public override string DebugTextInfo() => action == eAction.SetAttachment ? "Set Rope Attachment" : "Release Rope Attachment";
	}
}
