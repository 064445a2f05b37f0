// Stands in for the Unity engine (UnityEngine.Space): the coordinate space of Transform moves and rotations.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
