// Stands in for the Unity editor (namespace UnityEditor): a few src files import it outside `#if UNITY_EDITOR` but
// use none of its members there, so only the namespace (held by this one type) is needed. The game runs as a player.
namespace UnityEditor
{
    public static class EditorApplication
    {
    }
}
