using UnityEngine;

namespace brivatia
{
    //component to allow for a prefab to define certain attributes to make using the component
    // easier in the Unit editor (eg it has a scene that is its preferred/normal playing environment)
    public class PrefabHeader : MonoBehaviour
    {
        /// <summary>
        /// The scene this prefab is normally played in, used for setting it up in the editor.
        /// </summary>
        public SceneDescription editorSceneSetup;
    }
}
