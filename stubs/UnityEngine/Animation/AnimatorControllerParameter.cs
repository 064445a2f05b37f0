// Stands in for the Unity engine (UnityEngine.AnimatorControllerParameter, AnimatorControllerParameterType): a
// parameter's name, hash, type and default values.
namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public class AnimatorControllerParameter
    {
        public string name { get; internal set; }
        public int nameHash { get { return AnimatorHash.Crc32(name); } }
        public AnimatorControllerParameterType type { get; internal set; }
    }
}
