/*
 * An NPC interaction that hides the entity and shows a dummy in its place. The dummy waves while
 * the enemy faces away from the passage and holds pose 0 otherwise. Each update compares the
 * enemy's facing with the direction to the passage, and the safe/unsafe choice uses hysteresis so
 * it does not flicker near the thresholds.
 */
using UnityEngine;

namespace brivatia
{
    public class NPCAlertOthers : NPCInteraction
    {
        [SerializeField]
        private DummyAnimator dummy;
        [SerializeField]
        private Transform enemy;
        [SerializeField]
        private Transform passage;
        [SerializeField, Range(-1,1)]
        private float startThreshold;
        [SerializeField, Range(-1,1)]
        private float endThreshold;
        [SerializeField]
        private float waveFrequency = 5f;
        
        /// <summary>
        /// isSafe is the current wave decision. set is true once the dot has reached ±0.9 since the
        /// last switch, which arms the threshold checks.
        /// </summary>
        private bool isSafe;
        private bool set;

        public override void StartInteraction(EntityBase entity)
        {
            base.StartInteraction(entity);
            
            dummy.Initialize();
            dummy.SetPose(0);
            dummy.gameObject.SetActive(true);
            entity.SetHidden(true);
        }

        public override void UpdateInteraction(float deltaTime)
        {
            Vector3 forward = enemy.forward;
            Vector3 enemyToPassage = Vector3.Normalize(passage.position - enemy.position);
            float dot = Vector3.Dot(forward, enemyToPassage);

            // Once armed, safe turns unsafe at endThreshold and unsafe turns safe at
            // startThreshold. Either switch disarms again, so the next change needs |dot| ≥ 0.9
            // first.
            if (set)
            {
                if (isSafe && dot >= endThreshold)
                {
                    isSafe = false;
                    set = false;
                }
                else if (!isSafe && dot <= startThreshold)
                {
                    isSafe = true;
                    set = false;
                }
            }
            else
            {
                // Example: unarmed with dot -0.95, the dummy becomes safe and armed. With
                // endThreshold 0.5, a later dot of 0.6 makes it unsafe and disarmed.
                if (dot >= 0.9f)
                {
                    isSafe = false;
                    set = true;
                }
                else if (dot <= -0.9f)
                {
                    isSafe = true;
                    set = true;
                }
            }

            if (isSafe)
            {
                // Maps the sine into a blend between poses 1 and 2 that oscillates at
                // waveFrequency.
                dummy.LerpPose(1, 2, MathUtils.CheapSin(Time.time * waveFrequency) * 0.5f + 0.5f);
            }
            else
            {
                dummy.SetPose(0);
            }
        }

        public override void EndInteraction()
        {
            base.EndInteraction();
            
            dummy.gameObject.SetActive(false);
            interactingEntity.SetHidden(false);
        }

        public override bool IsLoopingBehaviour()
        {
            return true;
        }
    }
}
