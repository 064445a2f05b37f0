/*
 * Animated entity with no additions; all behaviour comes from EntityAnimated.
 */
using brivatia.ai;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/EntityAnimatedAI")]
    public class EntityAnimatedAI : EntityAnimated
    {
    }
}
