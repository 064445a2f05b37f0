/*
 * Declares a MonoBehaviour that has no fields or methods of its own.
 */
using UnityEngine;

namespace brivatia
{
    public class TweenBase : MonoBehaviour
    {
    }
}
