// Stands in for the Unity engine (UnityEngine.ComputeShader): kernels are named and numbered, values set are kept;
// Dispatch runs nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        private readonly Dictionary<string, int> m_Kernels = new Dictionary<string, int>();
        private readonly ShaderProperties m_Values = new ShaderProperties();
        private readonly Dictionary<int, ShaderProperties> m_KernelValues = new Dictionary<int, ShaderProperties>();

        /// <summary>Each kernel name gets the next index on first look-up.</summary>
        public int FindKernel(string name)
        {
            int k;
            // Any name gets an index here; Unity throws for a kernel the shader does not define.
            if (!m_Kernels.TryGetValue(name ?? string.Empty, out k))
            {
                k = m_Kernels.Count;
                m_Kernels[name ?? string.Empty] = k;
            }
            return k;
        }

        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            // Fixed at 8x8x1 here; Unity reports the kernel's declared numthreads.
            x = 8;
            y = 8;
            z = 1;
        }

        public void SetFloat(string name, float val) { m_Values.Set(Shader.PropertyToID(name), val); }
        public void SetFloat(int nameID, float val) { m_Values.Set(nameID, val); }
        public void SetInt(string name, int val) { m_Values.Set(Shader.PropertyToID(name), val); }
        public void SetVector(string name, Vector4 val) { m_Values.Set(Shader.PropertyToID(name), val); }
        public void SetVector(int nameID, Vector4 val) { m_Values.Set(nameID, val); }
        public void SetMatrix(string name, Matrix4x4 val) { m_Values.Set(Shader.PropertyToID(name), val); }

        public void SetTexture(int kernelIndex, string name, Texture texture) { Kernel(kernelIndex).Set(Shader.PropertyToID(name), texture); }
        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer) { Kernel(kernelIndex).Set(Shader.PropertyToID(name), buffer); }

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
        public void DispatchIndirect(int kernelIndex, ComputeBuffer argsBuffer, uint argsOffset = 0) { }

        private ShaderProperties Kernel(int kernelIndex)
        {
            ShaderProperties p;
            if (!m_KernelValues.TryGetValue(kernelIndex, out p))
            {
                p = new ShaderProperties();
                m_KernelValues[kernelIndex] = p;
            }
            return p;
        }
    }
}
