/*
 * A component holding only a scene name and a base-scene flag, with no behaviour of its own.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneDescription : MonoBehaviour
    {
        public string sceneName = "";
        [Header("Do we want to load a base scene too?")]
        public bool useScene = false;
    }
}
