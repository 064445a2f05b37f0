/*
 * Holds a location and a text note set in the inspector; it has no behaviour of its own.
 */
using brivatia;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UIElements;

namespace brivatia
{
    public class DebugSceneNotes : MonoBehaviour
    {
        //
        // Params
        //
        public Vector3 location;

        public string text;
    }
}
