/*
 * A timed hug: hides both the entity and the current player and shows combined hug visuals. It
 * keeps the player at this object's position for hugDuration seconds, then restores both and
 * leaves them standing here.
 */
using UnityEngine;

namespace brivatia
{
    public class NPCHugJohn : NPCInteraction
    {
        [SerializeField]
        private GameObject dummyHugVisuals;
        [SerializeField]
        private float hugDuration = 3f;

        private float lifeTime;
        
        public override void StartInteraction(EntityBase entity)
        {
            base.StartInteraction(entity);
            
            lifeTime = 0;
            dummyHugVisuals.SetActive(true);
            entity.SetHidden(true);
            AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.SetHidden(true);
            
        }

        public override void UpdateInteraction(float deltaTime)
        {
            lifeTime += deltaTime;
            // Written every frame, which keeps the hidden player at this object's position.
            AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position = transform.position;
            
            if (lifeTime >= hugDuration)
            {
                EndInteraction();
            }
        }

        public override void EndInteraction()
        {
            base.EndInteraction();
            dummyHugVisuals.SetActive(false);
            interactingEntity.SetHidden(false);
            // The entity and the player both end at this object's position.
            interactingEntity.transform.position = transform.position;
            AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.SetHidden(false);
            AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position = transform.position;
        }
    }
}
