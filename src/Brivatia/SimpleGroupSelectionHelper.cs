/*
 * Empty marker component; Unity allows only one per GameObject.
 */
using Obi;
using UnityEngine;

namespace brivatia
{
    [DisallowMultipleComponent]
    public class SimpleGroupSelectionHelper : MonoBehaviour
    {
    }
}
