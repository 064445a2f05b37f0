using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Marks an object's colliders as a surface of the given material. materialRead is the render
    /// material read from the object's renderer, against which the mud materials of a surface
    /// material asset are matched.
    /// </summary>
    public class SurfaceMaterialTag : MonoBehaviour
    {
        public SurfaceMaterialAsset surfaceMaterialAsset;

        public Material materialRead
        {
            get
            {
                if (!hasReadMaterial)
                {
                    var tagRenderer = GetComponent<Renderer>();
                    cachedMaterial = tagRenderer ? tagRenderer.sharedMaterial : null;
                    hasReadMaterial = true;
                }
                return cachedMaterial;
            }
        }

        private Material cachedMaterial;
        private bool hasReadMaterial;
    }
}
