/*
 * Empty component that gives the animation controllers a common base type.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    public class AnimationControllerBase : MonoBehaviour
    {
    }
}
