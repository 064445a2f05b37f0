// Stands in for the Unity engine (UnityEngine.Rendering.CommandBuffer, RenderTargetIdentifier,
// ScriptableRenderContext, RenderPipelineManager): commands are recorded nowhere and nothing runs them; the
// render-pipeline events are kept but never raised, since no camera renders.
using System;

namespace UnityEngine.Rendering
{
    public struct RenderTargetIdentifier
    {
        private readonly Texture m_Texture;

        public RenderTargetIdentifier(Texture tex) { m_Texture = tex; }

        public static implicit operator RenderTargetIdentifier(Texture tex) { return new RenderTargetIdentifier(tex); }
    }

    public class CommandBuffer
    {
        public string name { get; set; } = string.Empty;

        public void Clear() { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) { }
    }

    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }
}
