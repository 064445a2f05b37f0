using System;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Gathers the metaballs (spheres or boxes, joined or cut, with soft edges) that MetaballEntity
    /// components add every frame, for the renderer that draws them as one blended surface and for
    /// shapes that test points against them. What was added during a frame is published at its end,
    /// so GetData always returns one whole frame's set.
    /// </summary>
    [ExecuteInEditMode]
    public class MetaballRenderer : MonoBehaviour
    {
        public struct MetaballData
        {
            public Vector3 position;
            public Vector3 halfScale;
            public float softness;
            /// <summary>
            /// eFlags bits.
            /// </summary>
            public int state;
        }

        [Flags]
        public enum eFlags
        {
            Box = 1,
            Negative = 2,
        }

        [Tooltip("The renderer that draws the metaballs; its bounds are the volume they may live in")]
        public MeshRenderer m_renderer;

        private MetaballData[] gathering = new MetaballData[16];
        private int gatheringCount;
        private MetaballData[] published = new MetaballData[16];
        private int publishedCount;

        public void AddEntity(MetaballData data)
        {
            if (gatheringCount == gathering.Length)
            {
                Array.Resize(ref gathering, gathering.Length * 2);
            }
            gathering[gatheringCount++] = data;
        }

        /// <summary>
        /// The metaballs of the last whole frame; only the first count entries are in use.
        /// </summary>
        public MetaballData[] GetData(out int count)
        {
            count = publishedCount;
            return published;
        }

        void LateUpdate()
        {
            var swap = published;
            published = gathering;
            publishedCount = gatheringCount;
            gathering = swap;
            gatheringCount = 0;
        }
    }
}
