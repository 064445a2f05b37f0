/*
 * Sets this object's Text to a welcome line naming its scene. This runs only when the component is
 * reset in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    public class DisplaySceneNameOnWorldCanvas : MonoBehaviour
    {
        Text canvasText;
        string canvasString;

        void Reset()
        {
            InitializeName();
        }

        void InitializeName()
        {
            canvasText = GetComponent<Text>();
            canvasString = gameObject.scene.name;
            canvasText.text = "Welcome to " + canvasString;
        }
    }
}
