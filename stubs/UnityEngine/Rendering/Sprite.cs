// Stands in for the Unity engine (UnityEngine.Sprite): a sprite asset reference; nothing is drawn.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
