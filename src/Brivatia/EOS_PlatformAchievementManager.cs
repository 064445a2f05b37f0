/*
 * Empty subclass; it behaves exactly like PlatformAchievementManager.
 */
using UnityEngine;

namespace brivatia
{
    public class EOS_PlatformAchievementManager : PlatformAchievementManager
    {
    }
}
