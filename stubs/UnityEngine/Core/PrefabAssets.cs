// Stands in for the Unity engine's prefab assets: a start program builds them in code (Unity loads them from the
// project's assets). A prefab lives in no scene: its scripts get no messages, the object searches don't see it,
// GetComponent(s)InChildren answer on it as on a scene object, and Instantiate gives an active clone in a scene.
namespace UnityEngine
{
    public static class PrefabAssets
    {
        /// <summary>Start program only: a new, empty prefab root. Children are put under it with SetParent, components
        /// added with AddComponent, fields set directly, as the prefab's serialized data would hold them.</summary>
        public static GameObject Create(string name)
        {
            GameObject go = new GameObject(name, typeof(Transform), true);
            go.m_Transform.AttachNew(null, SceneManagement.SceneManager.PrefabAssetScene());
            return go;
        }
    }
}
