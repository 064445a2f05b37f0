// Stands in for the Unity engine (UnityEngine.Assertions). The scripts import this namespace but call nothing
// in it; a namespace needs a type to be seen from another assembly, so it holds Assert with no members.
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
