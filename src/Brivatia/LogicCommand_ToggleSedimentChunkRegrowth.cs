/*
 * Logic action that, in one call, copies enableRegrowth into canRegrow on every assigned sediment
 * chunk and always reports done; DebugTextInfo phrases the same setting as a sentence.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class LogicCommand_ToggleSedimentChunkRegrowth : LogicCommand_Action
    {
        public bool enableRegrowth = true;
        public SedimentChunk[] sedimentChunks;

        public override bool DoneExecuting()
        {
            // A null array finishes at once with nothing changed.
            if (sedimentChunks == null)
                return true;

            for (int i = 0; i < sedimentChunks.Length; i++)
            {
                sedimentChunks[i].canRegrow = enableRegrowth;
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

            if (enableRegrowth)
                return "Turn on Sediment Chunk regrowth for " + names + ".";
            else
                return "Turn off Sediment Chunk regrowth for " + names + ".";
        }
    }
}
