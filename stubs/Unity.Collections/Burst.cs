// Stands in for the Unity Burst package (Unity.Burst.BurstCompileAttribute, Unity.Burst.Intrinsics.v64): the
// attribute marks code for the Burst compiler, which does not exist here, so the code runs as plain C#; v64 is a
// 64-bit value seen as four 16-bit lanes.
using System;
using System.Runtime.InteropServices;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Assembly)]
    public class BurstCompileAttribute : Attribute
    {
    }
}

namespace Unity.Burst.Intrinsics
{
    [StructLayout(LayoutKind.Explicit)]
    public struct v64
    {
        [FieldOffset(0)] public ushort UShort0;
        [FieldOffset(2)] public ushort UShort1;
        [FieldOffset(4)] public ushort UShort2;
        [FieldOffset(6)] public ushort UShort3;

        public v64(ushort a, ushort b, ushort c, ushort d)
        {
            UShort0 = a;
            UShort1 = b;
            UShort2 = c;
            UShort3 = d;
        }
    }
}
