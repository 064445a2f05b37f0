// Stands in for the Unity engine (UnityEngine.UIElements): src/ imports the namespace and uses nothing in it;
// this one type makes the namespace exist for another assembly.
namespace UnityEngine.UIElements
{
    public class VisualElement
    {
    }
}
