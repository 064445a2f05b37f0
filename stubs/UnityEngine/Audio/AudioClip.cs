// Stands in for the Unity engine (UnityEngine.AudioClip): an asset the code only passes around.
namespace UnityEngine
{
    public class AudioClip : Object
    {
    }
}
