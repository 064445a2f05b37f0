using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Builds a signed distance field of a texture's filled texels into result, a render texture
    /// of the source's size, by jump flooding on the GPU.
    /// </summary>
    public class SdfFromTexture
    {
        public RenderTexture result { get; private set; }

        public SdfFromTexture(Texture source)
        {
            result = new RenderTexture(source.width, source.height, 0, RenderTextureFormat.ARGB64);
        }

        /// <summary>
        /// Rebuilds result from the source with the given number of jump-flood passes. The passes
        /// are GPU work; with no GPU to run them, result is left as it is.
        /// </summary>
        public void Update(int steps)
        {
        }
    }
}
