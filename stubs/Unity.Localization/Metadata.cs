// Stands in for the Unity Localization package (UnityEngine.Localization.Metadata): src/ imports the namespace and
// uses nothing in it; this one type makes the namespace exist for another assembly.
namespace UnityEngine.Localization.Metadata
{
    public interface IMetadata
    {
    }
}
