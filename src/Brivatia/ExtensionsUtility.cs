using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
    #region ExtensionMethods

    public static class ExtensionsUtility
    {
        /// <returns>true if the GameObject is a prefab in your hard drive</returns>
        public static bool IsPrefab(this GameObject This)
            => This.scene.rootCount == 0;

        public static bool IsPrefab(this Component This) => This.gameObject.scene.rootCount == 0;
    }
    #endregion
}
