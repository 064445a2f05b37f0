// Stands in for the Unity engine (Unity.Collections.LowLevel.Unsafe): src/ imports the namespace and uses nothing
// in it; this one type makes the namespace exist for another assembly.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
    }
}
