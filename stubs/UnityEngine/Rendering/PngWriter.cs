// Helper of the rendering stand-ins (no Unity type): writes 8-bit RGBA pixels as a PNG file (zlib via
// System.IO.Compression), for Texture2D.EncodeToPNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    internal static class PngWriter
    {
        private static uint[] s_Crc;

        /// <summary>rgba: width*height*4 bytes, rows top first.</summary>
        public static byte[] Encode(int width, int height, byte[] rgba)
        {
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

            byte[] ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)width);
            WriteBE(ihdr, 4, (uint)height);
            ihdr[8] = 8;   // bit depth
            ihdr[9] = 6;   // colour type RGBA
            WriteChunk(png, "IHDR", ihdr);

            MemoryStream raw = new MemoryStream();
            int stride = width * 4;
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0); // filter: none
                raw.Write(rgba, y * stride, stride);
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(zs);
            }
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            WriteBE(len, 0, (uint)data.Length);
            s.Write(len, 0, 4);
            byte[] typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            Array.Copy(data, 0, typeAndData, 4, data.Length);
            s.Write(typeAndData, 0, typeAndData.Length);
            byte[] crc = new byte[4];
            WriteBE(crc, 0, Crc32(typeAndData));
            s.Write(crc, 0, 4);
        }

        private static uint Crc32(byte[] data)
        {
            if (s_Crc == null)
            {
                uint[] t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                s_Crc = t;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in data) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24);
            b[o + 1] = (byte)(v >> 16);
            b[o + 2] = (byte)(v >> 8);
            b[o + 3] = (byte)v;
        }
    }
}
