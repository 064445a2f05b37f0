// Temporary placeholders of types owned by other parts; removed at merge.
using UnityEngine;

// helpers: the inspector attribute that picks a listener asset.
namespace Brivatia
{
    public class AudioListenerSelectionAttribute : PropertyAttribute
    {
        public bool leaveDefaultAsNull { get; set; } = true;
    }
}
