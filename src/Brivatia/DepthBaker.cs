using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Holds a baked depth texture for materials and VFX graphs to read.
    /// </summary>
    public class DepthBaker : MonoBehaviour
    {
        public Texture depthTexture;
    }
}
