using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class POITester : MonoBehaviour
    {
        //2021 - no longer in use. 
        //  This was a test component developer while working on using point cache files (sampling softbody elements
        //  rather than using baked particle groups).
        //  Preset should can't exist anymore (since they would be part of softbody to turn OFF or ON it
        //  but we can't since we don't know what that would be and visually can;t see if something goes wrong)

        public List<GameObject> activations;

        public enum eStyle
        {
            EnableOne,
            DisableOne,
        };

        public eStyle style = eStyle.DisableOne;
        public float testingPeriod = 4.0f;
        float timer;

        void Update()
        {
            float deltaTime = Time.deltaTime;
            timer += deltaTime;
            // Wraps the timer back into the range 0 to testingPeriod.
            while(timer >= testingPeriod)
            {
                timer -= testingPeriod;
            }

            if (activations == null || activations.Count == 0)
                return;

            float progress = timer / testingPeriod;
            // Each object gets an equal slice of the period. For example, 4 objects, a period of 4
            // and a timer of 2.5 give 0.625 * 4 = 2.5, truncated to index 2.
            int activatedIndex = (int)(activations.Count * progress);
            for (int i = 0; i < activations.Count; i++)
            {
                bool isActive = (activatedIndex == i);
                // DisableOne inverts the pick, so every object except one is active.
                if (style == eStyle.DisableOne)
                    isActive = !isActive;

                Utils.EnsureActive(activations[i], isActive);
            }
        }
    }
}
