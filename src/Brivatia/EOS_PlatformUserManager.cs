/*
 * Empty subclass; it behaves exactly like PlatformUserManager.
 */
using UnityEngine;

namespace brivatia
{
    public class EOS_PlatformUserManager : PlatformUserManager
    {

    }
}
