/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

#pragma warning disable 1591

namespace brivatia
{
    public class MeltableEgg_Test : MonoBehaviour
    {
    }
}
