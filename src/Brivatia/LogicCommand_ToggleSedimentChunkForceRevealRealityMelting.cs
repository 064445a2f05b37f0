/*
 * Scripted logic step that turns the force-reveal reality-melting flag on or off for every listed
 * sediment chunk, then completes.
 */
using UnityEngine;
using Brivatia;

namespace brivatia {
	public class LogicCommand_ToggleSedimentChunkForceRevealRealityMelting : LogicCommand_Action {
		public bool forceRevealRealityMelting = true;
		public brivatia.SedimentChunk[] sedimentChunks;

		public override bool DoneExecuting() {
			// A null array completes without doing anything.
			if (sedimentChunks == null)
				return true;

			for (int i = 0; i < sedimentChunks.Length; i++) {
				sedimentChunks[i].ForceRevealRealityMelting(forceRevealRealityMelting);
			}

			return true;
		}

		public override string DebugTextInfo() {
			string sedimentList = "";
			if (sedimentChunks != null && sedimentChunks.Length > 0) {
				for (int i = 0; i < sedimentChunks.Length; i++) {
					// Chunk names are joined with commas; for example, three chunks give "A, B,
					// C". A null or empty array shows "no chunks".
					if (i > 0) sedimentList += ", ";
					sedimentList += sedimentChunks[i].name;
				}
			} else {
				sedimentList = "no chunks";
			}

			if (forceRevealRealityMelting)
				return $"Turn on Sediment Chunk force reveal reality melting for {sedimentList}.";
			else
				return $"Turn off Sediment Chunk force reveal reality melting for {sedimentList}.";
		}
	}
}
