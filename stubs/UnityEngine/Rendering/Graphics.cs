// Stands in for the Unity engine (UnityEngine.Graphics, GL, LightProbeProxyVolume): nothing is drawn; every draw,
// blit and copy call returns at once.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0,
            MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true, bool useLightProbes = true) { }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1,
            MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true,
            int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes) { }

        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs,
            int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On,
            bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes,
            LightProbeProxyVolume lightProbeProxyVolume = null) { }

        public static void DrawProcedural(Material material, Bounds bounds, MeshTopology topology, int vertexCount, int instanceCount = 1,
            Camera camera = null, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On,
            bool receiveShadows = true, int layer = 0) { }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null, int pass = -1) { }

        public static void Blit(Texture source, RenderTexture dest) { }

        public static void CopyTexture(Texture src, Texture dst) { }

        public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
    }

    public static class GL
    {
        public const int LINES = 1;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
    }

    /// <summary>Only referenced as the last parameter of Graphics.DrawMeshInstancedIndirect.</summary>
    public sealed class LightProbeProxyVolume : Behaviour
    {
    }
}
