/*
 * Restores a sediment chunk's dynamic state to its authored form and completes immediately. The
 * debug text says "(None selected)" when no chunk is assigned.
 */
using Brivatia;
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_ResetSedimentChunk : LogicCommand_Action
	{
		public SedimentChunk sedimentChunk;

		public override bool DoneExecuting()
		{
			// With no chunk assigned nothing is reset, and the command still completes.
			sedimentChunk?.RuntimeRefreshDynamicStates();

			return true;
		}
		
		public override string DebugTextInfo()
		{
			return $"Reset the state of Sediment Chunk \"{(sedimentChunk ? sedimentChunk.name : "(None selected)")}\" to the way it was authored.";
		}
	}
}
