// Stands in for the Unity engine (UnityEngine.Avatar, AvatarIKGoal, HumanBodyBones): an avatar with no humanoid
// mapping, and the enums that name IK goals and bones.
namespace UnityEngine
{
    public class Avatar : Object
    {
    }

    public enum AvatarIKGoal
    {
        LeftFoot = 0,
        RightFoot = 1,
        LeftHand = 2,
        RightHand = 3
    }
}
