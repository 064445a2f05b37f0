/*
 * Logic action that, in one call, sets disableDrawing to the inverse of enableRendering on every
 * assigned sediment chunk and always reports done; DebugTextInfo phrases the same setting as a
 * sentence.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class LogicCommand_ToggleSedimentChunkRendering : LogicCommand_Action
    {
        public bool enableRendering = true;
        public SedimentChunk[] sedimentChunks;

        public override bool DoneExecuting()
        {
            if (sedimentChunks == null)
                return true;

            for (int i = 0; i < sedimentChunks.Length; i++)
            {
                // Unassigned or destroyed entries test false and are skipped, so one empty slot
                // does not stop the rest.
                if (sedimentChunks[i])
                    sedimentChunks[i].disableDrawing = !enableRendering;
            }

            return true;
        }

        public override string DebugTextInfo()
        {
            string names = "";

            // A null or empty array is described as no chunks.
            if (sedimentChunks != null && sedimentChunks.Length > 0)
            {
                for (int i = 0; i < sedimentChunks.Length; i++)
                {
                    if (i > 0)
                        names += ", ";
                    names += sedimentChunks[i].name;
                }
            }
            else
                names = "no chunks";

            if (enableRendering)
                return "Turn on Sediment Chunk rendering for " + names + ".";
            else
                return "Turn off Sediment Chunk rendering for " + names + ".";
        }
    }
}
