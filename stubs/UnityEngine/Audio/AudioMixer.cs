// Stands in for the Unity engine (UnityEngine.Audio.AudioMixer): a script imports UnityEngine.Audio without using
// anything from it; this one type lets the namespace exist.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
    }
}
