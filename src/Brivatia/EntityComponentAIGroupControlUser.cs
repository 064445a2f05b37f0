using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Marks an entity as a possible member of an AI group. AIGroupControlBase finds this component
    /// on each entity it resolves from its members list and keeps it as the member's handle; the
    /// group reads the entity through GetOwner and OwnerPositionTracker.
    /// </summary>
    public class EntityComponentAIGroupControlUser : EntityComponent
    {
    }
}
