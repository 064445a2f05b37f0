/*
 * Empty subclass; it adds nothing to PlatformUser.
 */
using UnityEngine;

namespace brivatia
{
    public class GDK_PlatformUser : PlatformUser
    {
    }
}
