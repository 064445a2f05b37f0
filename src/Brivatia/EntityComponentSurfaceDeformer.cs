/*
 * Relays footsteps to surface deformation. At initialisation it subscribes to the owner's footstep
 * detector, and each detected footstep raises the static onFootstepEvent with the impact position
 * and this component's radius and strength. OnOwnerDestroyed removes the subscription.
 */
using Brivatia;
using System;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentSurfaceDeformer : EntityComponent
    {
        /// <summary>
        /// Static, so one subscriber hears footsteps from every instance. With no subscribers, the
        /// null-conditional invoke does nothing.
        /// </summary>
        public static event Action<Vector3, float, float> onFootstepEvent;

        public float deformationRadius;
        public float deformationStrength;

        private EntityComponentFootstepDetector m_entityComponentFootstepDetector;

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            m_entityComponentFootstepDetector = _owner.GetEntityComponent<EntityComponentFootstepDetector>();
            // Without a detector nothing is subscribed, and the matching check on destroy skips
            // unsubscribing.
            if (m_entityComponentFootstepDetector)
            {
                m_entityComponentFootstepDetector.footstepDetectedEvent += OnFootDetectedEvent;
            }
        }

        public override void OnOwnerDestroyed()
        {
            if (m_entityComponentFootstepDetector)
            {
                m_entityComponentFootstepDetector.footstepDetectedEvent -= OnFootDetectedEvent;
            }

            base.OnOwnerDestroyed();
        }

        private void OnFootDetectedEvent(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo)
        {
            onFootstepEvent?.Invoke(footInfo.impactPosition, deformationRadius, deformationStrength);
        }
    }
}
