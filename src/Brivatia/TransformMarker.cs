/*
 * Declares an empty MonoBehaviour with no fields or behavior of its own.
 */
using UnityEngine;

namespace brivatia
{
    public class TransformMarker : MonoBehaviour
    {
    }
}
