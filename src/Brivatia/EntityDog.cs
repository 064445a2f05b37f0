/*
 * Animated entity type adding nothing of its own, listed under Entity/EntityDog.
 */
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityDog")]
    public class EntityDog : EntityAnimated
    {
    }
}
