/*
 * Entity component with no members of its own; all behaviour comes from EntityBase.
 */
using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityAI")]
    public class EntityAI : EntityBase
    {
    }
}
