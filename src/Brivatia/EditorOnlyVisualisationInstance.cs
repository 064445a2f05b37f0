using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Base of scene objects that show a preview of what they stand for while editing (a
    /// spawner's prefab, a waypoint's formation). The preview is editor-only; at run time this adds
    /// nothing.
    /// </summary>
    public abstract class EditorOnlyVisualisationInstance : MonoBehaviour
    {
    }
}
