// Stands in for the Unity engine (UnityEngine.RenderTexture, RenderTextureFormat, RenderTextureMemoryless): render
// targets keep their size and settings; nothing is ever drawn into them. GetTemporary hands out new textures.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        ARGB64 = 10,
        RFloat = 14,
        R8 = 16,
        R16 = 28
    }

    public enum RenderTextureMemoryless
    {
        None = 0,
        Color = 1,
        Depth = 2,
        MSAA = 4
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        /// <summary>
        /// This stub does not keep depth and format, unlike Unity, where they stay readable on the
        /// texture. The GraphicsFormat constructors below also drop their format and mip count.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            name = string.Empty;
        }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth, format, 1) { }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format, int mipCount)
        {
            this.width = width;
            this.height = height;
            name = string.Empty;
        }

        /// <summary>The render target that ReadPixels reads; kept as set.</summary>
        public static RenderTexture active { get; set; }

        public bool enableRandomWrite { get; set; }

        /// <summary>Nothing to allocate: the texture exists in memory already.</summary>
        public bool Create() { return true; }

        public void Release() { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) temp.Release();
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 8,
        R8G8B8A8_UNorm = 4,
        R32G32B32A32_SFloat = 52
    }
}

namespace UnityEngine.Rendering
{
    public enum TextureDimension
    {
        Unknown = -1,
        None = 0,
        Any = 1,
        Tex2D = 2,
        Tex3D = 3,
        Cube = 4,
        Tex2DArray = 5,
        CubeArray = 6
    }
}
