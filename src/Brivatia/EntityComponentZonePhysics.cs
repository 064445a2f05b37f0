using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// This component enables the entity's child rigidbody only while it is inside an "enable_rigidbody" zone
    /// </summary>
    public class EntityComponentZonePhysics : EntityComponent
    {
        Rigidbody childRigidbody;

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            childRigidbody = GetComponentInChildren<Rigidbody>();
        }

        public override void OnUpdate(float elapsed)
        {
            // turn on when in zone
            if (childRigidbody != null)
            {
                ShapePrimitive primShape;

                // The rigidbody's object is switched on or off every update from the owner's
                // position in an "enable_rigidbody" shape, so nothing else can keep it toggled.
                if (ShapeManager.IsInside("enable_rigidbody", OwnerPositionTracker.position, out primShape))
                {
                    childRigidbody.gameObject.SetActive(true);
                }
                else
                {
                    childRigidbody.gameObject.SetActive(false);
                }
            }
        }
    }
}
