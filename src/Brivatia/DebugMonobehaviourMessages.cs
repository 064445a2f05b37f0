/*
 * Declares an empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;

namespace brivatia
{
    public class DebugMonobehaviourMessages : MonoBehaviour
    {
    }
}
