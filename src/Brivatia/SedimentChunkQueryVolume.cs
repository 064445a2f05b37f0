using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A box (this transform, with half extents in its local space) that measures how much of the
    /// sediment chunk nodes inside it still hold fill. The measure is taken late each frame while
    /// enabled and read back the next, so a result is there only after the first frame, and only
    /// while the box holds any node.
    /// </summary>
    public class SedimentChunkQueryVolume : MonoBehaviour
    {
        public Vector3 extents = Vector3.one * 0.5f;

        private brivatia.SedimentChunk.QueryResult latestResult;

        public bool TryGetAsyncQueryResult(out brivatia.SedimentChunk.QueryResult result)
        {
            result = latestResult;
            return latestResult.isValid;
        }

        void LateUpdate()
        {
            var worldToLocal = transform.worldToLocalMatrix;
            var boxBounds = SedimentPuddleQueryVolume.WorldBoundsOf(transform, extents);
            int contained = 0, withFill = 0, frozen = 0;
            float fill = 0f;
            var chunks = EnvironmentalSedimentSystem.ReadChunks();
            for (int i = 0; i < chunks.Count; i++)
            {
                if (chunks[i] && chunks[i].isActiveAndEnabled)
                {
                    chunks[i].CountNodesInBox(worldToLocal, extents, boxBounds, ref contained, ref withFill, ref fill, ref frozen);
                }
            }
            latestResult = new brivatia.SedimentChunk.QueryResult
            {
                isValid = contained > 0,
                nodesWithAnyFillProportion = contained > 0 ? (float)withFill / contained : 0f,
            };
        }
    }
}
