// Stands in for the Unity engine (UnityEngine.Avatar, AvatarIKGoal): an avatar with no humanoid mapping, and the
// goals of inverse kinematics.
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
