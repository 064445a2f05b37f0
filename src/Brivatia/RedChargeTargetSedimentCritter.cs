/*
 * Critter sediment whose height jitters randomly while charge power is positive and the player is
 * in its zone. The jitter range shrinks over time while charged and resets once charging stops,
 * after which the critter settles to a minimal height.
 */
using DG.Tweening;
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetSedimentCritter : RedChargeTarget_Dane
    {
        [SerializeField]
        private float calmDownRate = 2.0f;
        [SerializeField]
        private float randomHeightVariation = 3.0f;

        private float minimumHeight = 0.01f;
        private float originalRandomVariation;

        void Start()
        {
            originalRandomVariation = randomHeightVariation;
        }

        override protected void Update()
        {
            base.Update();
            var newPos = transform.localScale;
            if (ProtoChargePower.currentRedChargePower > 0 && Zone.IsInside(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position))
            {
                // The range drops by calmDownRate per second. From 3.0 at a rate of 2 it reaches
                // the minimum after about 1.5 s, and then stops shrinking.
                if (randomHeightVariation > minimumHeight)
                {
                    randomHeightVariation -= Time.deltaTime * calmDownRate;
                }
                newPos.y = Random.Range(minimumHeight, randomHeightVariation);
                transform.localScale = newPos;
            }
            else
            {
                // Restoring the range means the next charge starts with full jitter again.
                randomHeightVariation = originalRandomVariation;
                newPos.y = minimumHeight;
                transform.localScale = Vector3.Lerp(transform.localScale, newPos, Time.deltaTime);
            }
        }
    }
}
