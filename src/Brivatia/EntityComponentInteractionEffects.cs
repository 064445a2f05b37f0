/*
 * Drives two visual effects from the owner's movement. Every update publishes the owner's position
 * and liquidSedimentInteractorRadius as a global shader vector and sets the matching enable flag.
 * Each footstep reported by the owner's footstep detector starts the interaction-effector spawn
 * coroutine at the foot's impact point. The footstep subscription is made in OnOwnerInitialised,
 * only when a detector exists, and removed in OnOwnerDestroyed.
 */
using Unity.Mathematics;
using UnityEngine;

namespace brivatia {
    public class EntityComponentInteractionEffects : EntityComponent {
        public float effectorAnimSpeed = 1f;
        public float liquidSedimentInteractorRadius = 1f;

        private EntityComponentFootstepDetector m_entityComponentFootstepDetector;

        public override void OnOwnerInitialised(EntityBase _owner) {
            base.OnOwnerInitialised(_owner);

            m_entityComponentFootstepDetector = _owner.GetEntityComponent<EntityComponentFootstepDetector>();
            if (m_entityComponentFootstepDetector) {
                m_entityComponentFootstepDetector.footstepDetectedEvent += OnFootDetectedEvent;
            }

        }

        public override void OnOwnerDestroyed() {
            if (m_entityComponentFootstepDetector) {
                m_entityComponentFootstepDetector.footstepDetectedEvent -= OnFootDetectedEvent;
            }

            base.OnOwnerDestroyed();
        }
        public override void OnUpdate(float elapsed) {
            base.OnUpdate(elapsed);
            // The xyz components carry the world position and w carries the radius. They are
            // packed into one global so that any shader can read them.
            Shader.SetGlobalVector("_GLOBAL_PuddleJohnInteractor", new float4(transform.position, liquidSedimentInteractorRadius));
            Shader.SetGlobalInt("_GLOBAL_PuddleJohnInteractor_Enabled", 1);
        }

        void OnFootDetectedEvent(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo) {
            
            // effectorAnimSpeed is passed through as the effector's animation speed.
            StartCoroutine(InteractionEffectorManager.SpawnEffector(footInfo.impactPosition, effectorAnimSpeed));
        }
    }
}
