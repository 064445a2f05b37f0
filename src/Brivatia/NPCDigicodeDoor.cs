/*
 * Waits timeToTypeCode seconds, then raises doorPivot by 2 units over timeToOpen seconds and ends
 * the interaction.
 */
using UnityEngine;

namespace brivatia
{
    public class NPCDigicodeDoor : NPCInteraction
    {
        [SerializeField]
        private Transform doorPivot;
        [SerializeField]
        private float timeToTypeCode = 0.5f;
        [SerializeField]
        private float timeToOpen = 2f;

        private Vector3 startPos;
        private float lifeTime;
        
        public override void StartInteraction(EntityBase entity)
        {
            base.StartInteraction(entity);
            
            startPos = doorPivot.position;
        }

        public override void UpdateInteraction(float deltaTime)
        {
            lifeTime += deltaTime;

            if (lifeTime > timeToTypeCode)
            {
                // Example: with 0.5 and 2 as the times, lifeTime 1.5 gives t = 0.5, which is 1
                // unit up; Lerp clamps t to 1 at the end.
                doorPivot.position = Vector3.Lerp(startPos, startPos + Vector3.up * 2, (lifeTime-timeToTypeCode)/timeToOpen);

                if (lifeTime > timeToTypeCode + timeToOpen)
                {
                    EndInteraction();
                }
            }
            
        }
    }
}
