/*
 * Scripted logic step that sets every referenced sediment chunk and puddle to a snapshot type,
 * using separate types for chunks and puddles, then completes.
 */
using UnityEngine;
using Brivatia;

namespace brivatia {
	public class LogicCommand_SetSedimentSnapshot : LogicCommand_Action {
		[Header("Chunk Snapshots")]
		[ComponentGuidArrayType(typeof(SedimentChunk))]
		public ComponentGuidReferenceArray sedimentChunks;
		public SedimentChunk.SnapshotType chunkSnapshotType = SedimentChunk.SnapshotType.Dependee;

		[Header("Puddle Snapshots")]
		[ComponentGuidArrayType(typeof(SedimentPuddle))]
		public ComponentGuidReferenceArray sedimentPuddles;
		public SedimentPuddle.SnapshotType puddleSnapshotType = SedimentPuddle.SnapshotType.Dependee;

		public override bool DoneExecuting() {
			base.DoneExecuting();

			foreach(var o in sedimentChunks.items) {
				// Each referenced item is checked for the component, and items without it are
				// skipped.
				var chunk = o.GetComponent<SedimentChunk>();
				if(chunk) {
					chunk.SetToSnapshot(chunkSnapshotType);
				}
			}

			// Puddles are handled only after all chunks.
			foreach(var o in sedimentPuddles.items) {
				var puddle = o.GetComponent<SedimentPuddle>();
				if(puddle) {
					puddle.SetToSnapshot(puddleSnapshotType);
				}
			}

			return true;
		}
	}
}
