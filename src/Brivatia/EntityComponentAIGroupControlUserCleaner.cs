using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Group membership for a cleaner drone. It carries the drone's brain for the group and the
    /// cleaner target the drone has claimed (AICleanerTarget.InUseBy points back here while the
    /// claim lasts).
    /// </summary>
    public class EntityComponentAIGroupControlUserCleaner : EntityComponentAIGroupControlUser
    {
        [Header("Leave blank to use the owner's cleaner drone brain")]
        public EntityComponentAICleanerDroneBrain brain;

        /// <summary>
        /// The cleaner target this drone is working on, or null.
        /// </summary>
        public AICleanerTarget ActiveTarget { get; set; }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            if (!brain)
            {
                brain = owner.GetEntityComponent<EntityComponentAICleanerDroneBrain>();
            }
        }
    }
}
