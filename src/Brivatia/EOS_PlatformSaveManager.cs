/*
 * Empty subclass; it behaves exactly like PlatformSaveManager.
 */
using UnityEngine;

namespace brivatia
{
    public class EOS_PlatformSaveManager : PlatformSaveManager
    {

    }
}
