/*
 * Holds ripple layer, render texture and camera settings, and lazily caches the MeshRenderer on
 * the same GameObject; Start does nothing.
 */
using UnityEngine;

namespace brivatia
{
    public class WaterRipplesSetup : MonoBehaviour
    {
        public LayerMask rippleLayers;
        public int renderTextureResolution;
        public Camera cameraPrefab;
        
        private MeshRenderer waterRenderer;
        private RenderTexture rippleRT;

        private MeshRenderer WaterRenderer
        {
            get
            {
                // Looked up once and reused until the renderer is destroyed.
                if (waterRenderer == null)
                    waterRenderer = GetComponent<MeshRenderer>();
                return waterRenderer;
            }
        }

        void Start()
        {

        }
    }
}
