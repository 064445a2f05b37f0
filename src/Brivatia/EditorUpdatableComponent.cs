/*
 * Empty MonoBehaviour with no fields or methods, so it adds no behaviour to a GameObject.
 */
using UnityEngine;

namespace brivatia
{
    public class EditorUpdatableComponent : MonoBehaviour
    {
    }
}
