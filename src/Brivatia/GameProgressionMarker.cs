/*
 * A component that stands for one piece of game progress. Its object name is the key
 * FindProgressNamed searches by, and isTransientProgress is required for membership in an
 * exclusive group.
 */
using UnityEngine;

namespace brivatia
{
    public class GameProgressionMarker : MonoBehaviour
    {
        [Header ("Is this is a transient flag that can be set and then unset")]
        public bool isTransientProgress;

        [Header ("If this is a SceneLifetimeProgress, set the scene we load here")]
        public SceneDefinition optionalScene;

        void OnValidate ()
        {
            if (optionalScene)
            {
                // Only an empty name is replaced, with one built from the scene id. A hand-set
                // name is always kept.
                if (string.IsNullOrEmpty (name))
                {
                    var specialName = string.Format ("gpm_sceneRequired_{0}", optionalScene.id);

                    if (name != specialName)
                    {
                        name = specialName;
                    }
                }
            }
        }
    }
}
