/*
 * Empty component, added through the entity component menu, with no behaviour.
 */
using UnityEngine;
using UnityEngine.AI;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/NavMeshHelper")]
    public class NavMeshHelper : MonoBehaviour
    {

    }
}
