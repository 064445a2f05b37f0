/*
 * Marked to run in edit mode, so on its first `Update` in either mode it destroys itself from its
 * GameObject.
 */
using UnityEngine;

namespace brivatia
{
    [ExecuteInEditMode]
    public class GameProgressSection : MonoBehaviour
    {
        private void Update()
        {
            GameProgressSection component = gameObject.GetComponent<GameProgressSection>();
            if (component)
            {
                DestroyImmediate(component);
            }
        }
    }
}
