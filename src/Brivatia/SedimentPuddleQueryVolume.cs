using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A box (this transform, with half extents in its local space) that measures the puddle nodes
    /// inside it: how many, how filled and how frozen. Measured late each frame, so result holds the
    /// previous frame's measure.
    /// </summary>
    public class SedimentPuddleQueryVolume : MonoBehaviour
    {
        public Vector3 extents = Vector3.one * 0.5f;

        public SedimentPuddle.ShapeQueryResult result { get; private set; }

        /// <summary>
        /// The box's half extents in world units (its local extents scaled by the transform).
        /// </summary>
        public Vector3 encodedExtents => Vector3.Scale(extents, transform.lossyScale);

        void LateUpdate()
        {
            var worldToLocal = transform.worldToLocalMatrix;
            var boxBounds = WorldBoundsOf(transform, extents);
            int contained = 0, withFill = 0, frozen = 0;
            float fill = 0f;
            var puddles = EnvironmentalSedimentSystem.ReadPuddles();
            for (int i = 0; i < puddles.Count; i++)
            {
                if (puddles[i])
                {
                    puddles[i].CountNodesInBox(worldToLocal, extents, boxBounds, ref contained, ref withFill, ref fill, ref frozen);
                }
            }
            result = new SedimentPuddle.ShapeQueryResult
            {
                containedNodes = contained,
                normalisedFillAmount = contained > 0 ? fill / contained : 0f,
                normalisedFrozenAmount = contained > 0 ? (float)frozen / contained : 0f,
            };
        }

        /// <summary>
        /// World space box around a transform's local box of the given half extents.
        /// </summary>
        internal static Bounds WorldBoundsOf(Transform box, Vector3 halfExtents)
        {
            var matrix = box.localToWorldMatrix;
            var bounds = new Bounds(matrix.MultiplyPoint3x4(-halfExtents), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
            {
                bounds.Encapsulate(matrix.MultiplyPoint3x4(new Vector3(
                    (corner & 1) != 0 ? halfExtents.x : -halfExtents.x,
                    (corner & 2) != 0 ? halfExtents.y : -halfExtents.y,
                    (corner & 4) != 0 ? halfExtents.z : -halfExtents.z)));
            }
            return bounds;
        }
    }
}
