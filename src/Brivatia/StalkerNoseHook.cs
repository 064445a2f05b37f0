/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Brivatia
{
    public class StalkerNoseHook : MonoBehaviour
    {
       
    }
}
