/*
 * Identifies a scene object by three strings: its scene name, its parent's name (or a root
 * marker), and its own name. GetDebugSceneObjectAddress captures them from a live GameObject.
 * DeepCompare matches them against another address, or recomputes them from a GameObject with the
 * same Calc helpers. DisplayName joins them with colons.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace brivatia
{
    [System.Serializable]
    public class DebugSceneObjectAddress
    {
        public string objectName;
        public string sceneName;
        public string sceneLocation;

        public static string CalcObjectName(GameObject sceneObject)
        {
            return sceneObject.name;
        }

        public static string CalcSceneName(GameObject sceneObject)
        {
            return sceneObject.scene.name;
        }

        /// <summary>
        /// Records only the immediate parent's name. Two same-named objects under same-named
        /// parents at different depths therefore get equal addresses.
        /// </summary>
        public static string CalcSceneLocation(GameObject sceneObject)
        {
            if (sceneObject.transform.parent)
            {
                return sceneObject.transform.parent.name;
            }
            else
            {
                // Objects at the scene root get this fixed marker in place of a parent name.
                return "[*ROOT*]";
            }
        }

        public static DebugSceneObjectAddress GetDebugSceneObjectAddress(GameObject sceneObject)
        {
            Scene scene = sceneObject.scene;

            DebugSceneObjectAddress address = new DebugSceneObjectAddress();

            address.sceneName = CalcSceneName(sceneObject);
            address.sceneLocation = CalcSceneLocation(sceneObject);
            address.objectName = CalcObjectName(sceneObject);

            return address;
        }

        public bool DeepCompare(DebugSceneObjectAddress other)
        {
            // Calls string.Equals on this instance's fields, so a null field here throws. The
            // GameObject overload uses == and does not throw on null fields.
            if (this.objectName.Equals(other.objectName) && this.sceneLocation.Equals(other.sceneLocation) && this.sceneName.Equals(other.sceneName))
            {
                return true;
            }

            return false;
        }

        public bool DeepCompare(GameObject other)
        {
            if (this.objectName == CalcObjectName(other) && this.sceneLocation == CalcSceneLocation(other) && this.sceneName == CalcSceneName(other))
            {
                return true;
            }

            return false;
        }

        public string DisplayName
        {
            // For example, a root-level object named Door in scene Level1 gives
            // "Level1:[*ROOT*]:Door".
            get => $"{sceneName}:{sceneLocation}:{objectName}";
        }

        public GameObject TryFindSceneObject()
        {
            return null;
        }
    }

}
