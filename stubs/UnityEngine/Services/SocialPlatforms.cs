// Stands in for the Unity engine (UnityEngine.SocialPlatforms). The scripts import this namespace but use nothing
// in it; a namespace needs a type to be seen from another assembly, so it holds its small TimeScope enum.
namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope
    {
        Today = 0,
        Week = 1,
        AllTime = 2
    }
}
