/*
 * Empty subclass; it adds nothing to PlatformUser.
 */
using UnityEngine;

namespace brivatia
{
    public class EOS_PlatformUser : PlatformUser
    {

    }
}
