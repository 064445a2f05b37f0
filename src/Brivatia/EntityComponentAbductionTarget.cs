using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Lets an entity be abducted - beamed up by its EntityComponentBeamUpTarget - and, while that
    /// lasts, stops its own navigation from fighting the beam: the navigation behaviours drop their
    /// follow target whenever IsPreventingMovement is true.
    /// </summary>
    public class EntityComponentAbductionTarget : EntityComponent
    {
        [Header("Should our own navigation stop while we are being beamed up?")]
        public bool preventMovementWhileAbducted = true;

        private EntityComponentBeamUpTarget beamUpTarget;

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);
            beamUpTarget = owner.GetEntityComponent<EntityComponentBeamUpTarget>();
        }

        public bool IsPreventingMovement()
        {
            return preventMovementWhileAbducted && beamUpTarget && beamUpTarget.IsBeingBeamedUp;
        }
    }
}
