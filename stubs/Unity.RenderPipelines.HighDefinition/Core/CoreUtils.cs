// Stands in for the Scriptable Render Pipeline core package (UnityEngine.Rendering.CoreUtils, and the SRP
// DebugManager, not the project's own brivatia.DebugManager): the helpers src calls, and a runtime debug UI that
// is never shown.
namespace UnityEngine.Rendering
{
    public static class CoreUtils
    {
        public static void Destroy(Object obj)
        {
            if (obj != null) Object.Destroy(obj);
        }
    }

    public sealed class DebugManager
    {
        private static readonly DebugManager s_Instance = new DebugManager();

        public static DebugManager instance { get { return s_Instance; } }

        /// <summary>The render pipeline debug window; never open here.</summary>
        public bool displayRuntimeUI { get; set; }
    }
}
