// Stands in for the Scriptable Render Pipeline core package (UnityEngine.Rendering.RTHandle, RTHandles,
// RTHandleProperties, DepthBits): a scaled handle holds a render texture sized from the screen; nothing renders.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Rendering
{
    public enum DepthBits
    {
        None = 0,
        Depth8 = 8,
        Depth16 = 16,
        Depth24 = 24,
        Depth32 = 32
    }

    public struct RTHandleProperties
    {
        /// <summary>Viewport size over texture size (xy now, zw last frame): always whole here.</summary>
        public Vector4 rtHandleScale;
    }

    public class RTHandle
    {
        private RenderTexture m_RT;

        internal RTHandle(RenderTexture rt) { m_RT = rt; }

        public RTHandleProperties rtHandleProperties
        {
            get { return new RTHandleProperties { rtHandleScale = new Vector4(1f, 1f, 1f, 1f) }; }
        }

        public void Release()
        {
            if (m_RT != null) m_RT.Release();
            m_RT = null;
        }

        public static implicit operator Texture(RTHandle handle) { return handle == null ? null : handle.m_RT; }
    }

    public static class RTHandles
    {
        public static RTHandle Alloc(Vector2 scaleFactor, int slices = 1, DepthBits depthBufferBits = DepthBits.None,
            GraphicsFormat colorFormat = GraphicsFormat.R8G8B8A8_SRGB, FilterMode filterMode = FilterMode.Point,
            TextureWrapMode wrapMode = TextureWrapMode.Repeat, TextureDimension dimension = TextureDimension.Tex2D,
            bool enableRandomWrite = false, bool useMipMap = false, bool autoGenerateMips = true, bool isShadowMap = false,
            int anisoLevel = 1, float mipMapBias = 0f, bool enableMSAA = false, bool bindTextureMS = false,
            bool useDynamicScale = false, RenderTextureMemoryless memoryless = RenderTextureMemoryless.None, string name = "")
        {
            // Only size, depth, format, name, filter and random write are applied; the package
            // also honours wrap, slices, dimension, mips and MSAA.
            int w = Math.Max(1, (int)(Screen.width * scaleFactor.x));
            int h = Math.Max(1, (int)(Screen.height * scaleFactor.y));
            RenderTexture rt = new RenderTexture(w, h, (int)depthBufferBits, colorFormat);
            rt.name = name;
            rt.filterMode = filterMode;
            rt.enableRandomWrite = enableRandomWrite;
            rt.Create();
            return new RTHandle(rt);
        }
    }
}
