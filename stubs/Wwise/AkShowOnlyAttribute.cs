// Stands in for the Wwise Unity integration's inspector attribute AkShowOnlyAttribute (shows a field read-only).
using UnityEngine;

public class AkShowOnlyAttribute : PropertyAttribute
{
}
