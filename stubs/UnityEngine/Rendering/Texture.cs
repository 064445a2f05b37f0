// Stands in for the Unity engine (UnityEngine.Texture, Texture2D, Cubemap, TextureFormat, FilterMode,
// TextureWrapMode): textures keep their size, settings and (Texture2D) pixels in memory; nothing is uploaded.
// GetRawTextureData gives a copy of the pixels in the texture's format, so writes to it do not reach the texture.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        R16 = 9,
        R8 = 63,
        RGBAFloat = 20,
        RGBA64 = 74
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public class Texture : Object
    {
        private int m_Width, m_Height;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private static Texture2D s_Black;

        private Color[] m_Pixels;
        private readonly TextureFormat m_Format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            base.width = width;
            base.height = height;
            m_Format = textureFormat;
            name = string.Empty;
            m_Pixels = new Color[Math.Max(0, width) * Math.Max(0, height)];
        }

        /// <summary>A 4x4 black texture, shared.</summary>
        public static Texture2D blackTexture
        {
            get
            {
                if (s_Black == null)
                {
                    s_Black = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    for (int i = 0; i < s_Black.m_Pixels.Length; i++) s_Black.m_Pixels[i] = new Color(0f, 0f, 0f, 0f);
                    s_Black.name = "BlackTexture";
                }
                return s_Black;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return new Color(0f, 0f, 0f, 0f);
            // Coordinates outside the texture are always clamped here; Unity clamps or repeats
            // them by the texture's wrap mode.
            x = Math.Min(Math.Max(x, 0), width - 1);
            y = Math.Min(Math.Max(y, 0), height - 1);
            return m_Pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null) return;
            Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length));
        }

        public Color32[] GetPixels32()
        {
            Color32[] r = new Color32[m_Pixels.Length];
            for (int i = 0; i < r.Length; i++)
            {
                Color c = m_Pixels[i];
                r[i] = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
            }
            return r;
        }

        /// <summary>Nothing to upload (and no mipmaps to rebuild).</summary>
        public void Apply(bool updateMipmaps = true) { }

        /// <summary>Reads from the active render target, where nothing is ever drawn: the area reads as clear (0,0,0,0).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
                }
            }
        }

        /// <summary>The pixels as a PNG file (8-bit RGBA, rows top first).</summary>
        public byte[] EncodeToPNG()
        {
            byte[] rgba = new byte[m_Pixels.Length * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = m_Pixels[(height - 1 - y) * width + x];
                    int o = (y * width + x) * 4;
                    rgba[o] = ToByte(c.r);
                    rgba[o + 1] = ToByte(c.g);
                    rgba[o + 2] = ToByte(c.b);
                    rgba[o + 3] = ToByte(c.a);
                }
            }
            return PngWriter.Encode(width, height, rgba);
        }

        public void LoadRawTextureData(byte[] data)
        {
            // Data shorter than the texture fills only the first pixels here; Unity rejects data
            // too small for the texture.
            if (data != null) DecodeRaw(data);
        }

        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            byte[] raw = EncodeRaw();
            Span<T> items = MemoryMarshal.Cast<byte, T>(raw.AsSpan());
            // The caller owns this Persistent allocation and must dispose it; Unity's array views
            // the texture's own memory and needs no Dispose.
            NativeArray<T> result = new NativeArray<T>(items.Length, Allocator.Persistent);
            for (int i = 0; i < items.Length; i++) result[i] = items[i];
            return result;
        }

        public void SetPixelData<T>(NativeArray<T> data, int mipLevel, int sourceDataStartIndex = 0) where T : struct
        {
            // Mip levels other than 0 are ignored here; Unity writes the data into that mip level.
            if (mipLevel != 0) return;
            T[] part = new T[Math.Max(0, data.Length - sourceDataStartIndex)];
            for (int i = 0; i < part.Length; i++) part[i] = data[sourceDataStartIndex + i];
            SetPixelDataFrom(part);
        }

        private void SetPixelDataFrom<T>(T[] items) where T : struct
        {
            if (typeof(T) == typeof(Color))
            {
                SetPixels((Color[])(object)items);
                return;
            }
            DecodeRaw(MemoryMarshal.AsBytes(items.AsSpan()).ToArray());
        }

        private int BytesPerPixel
        {
            get
            {
                switch (m_Format)
                {
                    case TextureFormat.Alpha8:
                    case TextureFormat.R8: return 1;
                    case TextureFormat.R16: return 2;
                    case TextureFormat.RGB24: return 3;
                    case TextureFormat.RGBA64: return 8;
                    case TextureFormat.RGBAFloat: return 16;
                    default: return 4;
                }
            }
        }

        private byte[] EncodeRaw()
        {
            int bpp = BytesPerPixel;
            byte[] raw = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                Color c = m_Pixels[i];
                int o = i * bpp;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: raw[o] = ToByte(c.a); break;
                    case TextureFormat.R8: raw[o] = ToByte(c.r); break;
                    case TextureFormat.R16: BitConverter.TryWriteBytes(raw.AsSpan(o, 2), ToUShort(c.r)); break;
                    case TextureFormat.RGB24: raw[o] = ToByte(c.r); raw[o + 1] = ToByte(c.g); raw[o + 2] = ToByte(c.b); break;
                    case TextureFormat.ARGB32: raw[o] = ToByte(c.a); raw[o + 1] = ToByte(c.r); raw[o + 2] = ToByte(c.g); raw[o + 3] = ToByte(c.b); break;
                    case TextureFormat.RGBA64:
                        BitConverter.TryWriteBytes(raw.AsSpan(o, 2), ToUShort(c.r));
                        BitConverter.TryWriteBytes(raw.AsSpan(o + 2, 2), ToUShort(c.g));
                        BitConverter.TryWriteBytes(raw.AsSpan(o + 4, 2), ToUShort(c.b));
                        BitConverter.TryWriteBytes(raw.AsSpan(o + 6, 2), ToUShort(c.a));
                        break;
                    case TextureFormat.RGBAFloat:
                        BitConverter.TryWriteBytes(raw.AsSpan(o, 4), c.r);
                        BitConverter.TryWriteBytes(raw.AsSpan(o + 4, 4), c.g);
                        BitConverter.TryWriteBytes(raw.AsSpan(o + 8, 4), c.b);
                        BitConverter.TryWriteBytes(raw.AsSpan(o + 12, 4), c.a);
                        break;
                    default: raw[o] = ToByte(c.r); raw[o + 1] = ToByte(c.g); raw[o + 2] = ToByte(c.b); raw[o + 3] = ToByte(c.a); break;
                }
            }
            return raw;
        }

        private void DecodeRaw(byte[] raw)
        {
            int bpp = BytesPerPixel;
            int n = Math.Min(m_Pixels.Length, raw.Length / bpp);
            for (int i = 0; i < n; i++)
            {
                int o = i * bpp;
                Color c;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: c = new Color(1f, 1f, 1f, raw[o] / 255f); break;
                    case TextureFormat.R8: c = new Color(raw[o] / 255f, 0f, 0f, 1f); break;
                    case TextureFormat.R16: c = new Color(BitConverter.ToUInt16(raw, o) / 65535f, 0f, 0f, 1f); break;
                    case TextureFormat.RGB24: c = new Color(raw[o] / 255f, raw[o + 1] / 255f, raw[o + 2] / 255f, 1f); break;
                    case TextureFormat.ARGB32: c = new Color(raw[o + 1] / 255f, raw[o + 2] / 255f, raw[o + 3] / 255f, raw[o] / 255f); break;
                    case TextureFormat.RGBA64:
                        c = new Color(BitConverter.ToUInt16(raw, o) / 65535f, BitConverter.ToUInt16(raw, o + 2) / 65535f,
                            BitConverter.ToUInt16(raw, o + 4) / 65535f, BitConverter.ToUInt16(raw, o + 6) / 65535f);
                        break;
                    case TextureFormat.RGBAFloat:
                        c = new Color(BitConverter.ToSingle(raw, o), BitConverter.ToSingle(raw, o + 4), BitConverter.ToSingle(raw, o + 8), BitConverter.ToSingle(raw, o + 12));
                        break;
                    default: c = new Color(raw[o] / 255f, raw[o + 1] / 255f, raw[o + 2] / 255f, raw[o + 3] / 255f); break;
                }
                m_Pixels[i] = c;
            }
        }

        private static byte ToByte(float v) { return (byte)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 255f); }
        private static ushort ToUShort(float v) { return (ushort)Math.Round(Math.Min(Math.Max(v, 0f), 1f) * 65535f); }
    }

    /// <summary>A cube texture asset; only referenced (RenderSettings.customReflection).</summary>
    public sealed class Cubemap : Texture
    {
    }
}
