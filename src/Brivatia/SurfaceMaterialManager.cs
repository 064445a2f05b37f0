using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Tells what surface a collider is, from the SurfaceMaterialTag on its object or the nearest
    /// one above it.
    /// </summary>
    public static class SurfaceMaterialManager
    {
        /// <summary>
        /// False, with no asset, for untagged colliders and tags without an asset.
        /// </summary>
        public static bool QuerySurfaceMaterial(Collider collider, out SurfaceMaterialAsset surfaceMaterial)
        {
            var tag = collider ? collider.GetComponentInParent<SurfaceMaterialTag>() : null;
            surfaceMaterial = tag ? tag.surfaceMaterialAsset : null;
            return surfaceMaterial;
        }

        /// <summary>
        /// The mesh drawn for a tagged surface (on the tag's object or below it), which may lie
        /// above the collider a character stands on. Leaves visualMesh as it was when there is none.
        /// </summary>
        public static bool QueryVisualMesh(Collider collider, ref MeshFilter visualMesh)
        {
            var tag = collider ? collider.GetComponentInParent<SurfaceMaterialTag>() : null;
            var meshFilter = tag ? tag.GetComponentInChildren<MeshFilter>() : null;
            if (!meshFilter)
            {
                return false;
            }
            visualMesh = meshFilter;
            return true;
        }
    }
}
