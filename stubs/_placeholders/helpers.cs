// Temporary placeholders of types owned by other parts; removed at merge.
using System;

namespace UnityEngine
{
    // math: UnityEngine.Random
    public static class Random
    {
        public static int Range(int minInclusive, int maxExclusive) { return minInclusive; }
    }

    // physics: RaycastHit, Physics, Physics2D
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
    }

    // anim: Animator, AnimatorStateInfo
    public class Animator : Behaviour
    {
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }
    }

    public struct AnimatorStateInfo
    {
        public bool IsName(string name) { return false; }
        public bool IsTag(string tag) { return false; }
    }

    // render: Gizmos, Mesh, Texture, Texture2D, RenderTexture, RenderTextureFormat, Sprite, Camera
    public static class Gizmos
    {
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
    }

    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public enum RenderTextureFormat
    {
        ARGB64 = 10,
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect { get; set; } = 16f / 9f;
    }

    // ui: GUI, ScaleMode
    public class GUI
    {
        public static Color contentColor { get; set; } = new Color(1f, 1f, 1f, 1f);
        public static void Label(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect, Color color, float borderWidth, float borderRadius) { }
    }

    public enum ScaleMode
    {
        StretchToFill = 0,
    }
}

namespace UnityEngine.Rendering
{
    // render: ScriptableRenderContext, RenderPipelineManager
    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
    }
}
