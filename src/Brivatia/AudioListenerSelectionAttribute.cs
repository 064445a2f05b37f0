using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Marks an AudioListenerAsset field so the inspector offers the listeners to pick from. With
    /// leaveDefaultAsNull the default choice leaves the field empty; otherwise the default
    /// listener is filled in.
    /// </summary>
    public class AudioListenerSelectionAttribute : PropertyAttribute
    {
        public bool leaveDefaultAsNull = true;
    }
}
