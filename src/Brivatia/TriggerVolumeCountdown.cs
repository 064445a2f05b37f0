/*
 * Fires trigger components once, after something has stayed inside the volume for countdown
 * seconds while the trigger is enabled. Leaving or disabling resets the count and re-arms the
 * trigger.
 */
using UnityEngine;

namespace brivatia
{
    public class TriggerVolumeCountdown : TriggerBase
    {
        public float countdown = 1;

        float counter;
        /// <summary>
        /// A single flag with no per-collider count, so any exit clears it even if another collider
        /// is still inside.
        /// </summary>
        bool targetIsInside;
        bool latched;
        
        void Update()
        {
            if (AppManagerSomerville.IsGameReady == false)
                return;

            if (targetIsInside && IsTriggerEnabled())
            {
                counter += Time.deltaTime;

                if(!latched && counter >= countdown)
                {
                    DoTriggerComponents();
                    latched = true;
                }
            }
            else 
            {
                counter = 0;
                latched = false;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            targetIsInside = true;
        }

        private void OnTriggerExit(Collider other)
        {
            targetIsInside = false;
        }
    }
}
