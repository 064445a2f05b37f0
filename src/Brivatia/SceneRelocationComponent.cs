/*
 * Empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneRelocationComponent : MonoBehaviour
    {

    }
}
