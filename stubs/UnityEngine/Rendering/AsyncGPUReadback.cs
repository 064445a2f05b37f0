// Stands in for the Unity engine (UnityEngine.Rendering.AsyncGPUReadback, AsyncGPUReadbackRequest): a request is
// done at once with no error, its data are zeros of the requested size (nothing is ever drawn into the source),
// and the callback is called at once.
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Rendering
{
    public struct AsyncGPUReadbackRequest
    {
        private readonly int m_Bytes;

        internal AsyncGPUReadbackRequest(int bytes) { m_Bytes = bytes; }

        public bool done { get { return true; } }
        public bool hasError { get { return false; } }

        public void WaitForCompletion() { }

        public NativeArray<T> GetData<T>(int layer = 0) where T : struct
        {
            int size = Unsafe.SizeOf<T>();
            return new NativeArray<T>(size > 0 ? m_Bytes / size : 0, Allocator.Temp);
        }
    }

    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, GraphicsFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null)
        {
            int w = src != null ? Math.Max(1, src.width >> mipIndex) : 0;
            int h = src != null ? Math.Max(1, src.height >> mipIndex) : 0;
            AsyncGPUReadbackRequest request = new AsyncGPUReadbackRequest(w * h * BytesPerPixel(dstFormat));
            if (callback != null) callback(request);
            return request;
        }

        private static int BytesPerPixel(GraphicsFormat format)
        {
            switch (format)
            {
                case GraphicsFormat.R32G32B32A32_SFloat: return 16;
                case GraphicsFormat.None: return 0;
                default: return 4;
            }
        }
    }
}
