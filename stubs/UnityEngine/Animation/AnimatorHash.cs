// Stands in for the Unity engine (the string hash behind Animator.StringToHash and PropertyName): a CRC32 of the
// string's UTF-8 bytes, so the same string gives the same hash everywhere. Hashed strings are remembered so a
// parameter set by hash can still report its name.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    internal static class AnimatorHash
    {
        static readonly uint[] s_Table = BuildTable();
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();

        static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[i] = c;
            }
            return table;
        }

        internal static int Crc32(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            uint crc = 0xFFFFFFFFu;
            for (int i = 0; i < bytes.Length; i++)
            {
                crc = s_Table[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
            }
            int hash = unchecked((int)(crc ^ 0xFFFFFFFFu));
            lock (s_Names)
            {
                s_Names[hash] = text;
            }
            return hash;
        }

        internal static string NameOf(int hash)
        {
            string name;
            lock (s_Names)
            {
                if (s_Names.TryGetValue(hash, out name))
                {
                    return name;
                }
            }
            return hash.ToString();
        }
    }
}
