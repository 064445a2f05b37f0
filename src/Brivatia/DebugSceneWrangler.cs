/*
 * Declares an empty component marked to run in edit mode, with no fields or behaviour of its own.
 */
using brivatia;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UIElements;

namespace brivatia
{
    [ExecuteInEditMode]
    public class DebugSceneWrangler : MonoBehaviour
    {
    }
}
