/*
 * Drops a pivot along fallingMovement once any active charge reaches it, then calls
 * reInitialize.OnSpawned(false) on every frame after the fall completes. The lose flag is never
 * cleared in this component.
 */
using UnityEngine;

namespace brivatia
{
    public class ChargeTargetFallWhenCharged : BlueChargeTarget
    {
        [SerializeField]
        private Transform pivot;
        [SerializeField]
        private Vector3 fallingMovement = Vector3.down * 5;
        [SerializeField]
        private float fallingSpeed = 3;

        [SerializeField]
        private SpawnableItem reInitialize;

        private Vector3 startPos;
        private float fallValue;
        private bool lose;

        private void Start()
        {
            // World-space start position, which the fall interpolates away from.
            startPos = pivot.position;
        }

        protected override void TriggerPassiveEffect(float proximity, float deltaTime)
        {
        }

        protected override void TriggerActiveEffect(float intensity, float deltaTime)
        {
            lose = true;
        }

        protected override void OnEndUpdate(float deltaTime)
        {
            if (lose)
            {
                if (fallValue >= 1)
                {
                    reInitialize.OnSpawned(false);
                }
                else
                {
                    // With fallingSpeed 3 the fall takes about a third of a second. fallValue can
                    // pass 1 on the last step, and Vector3.Lerp clamps it to the end point.
                    fallValue += fallingSpeed * deltaTime;
                    pivot.position = Vector3.Lerp(startPos, startPos + fallingMovement, fallValue);
                }
            }
        }
    }
}
