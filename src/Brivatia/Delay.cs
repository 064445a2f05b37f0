/*
 * Adds up frame time and, once delay seconds have passed, activates enableAfterDelay a single
 * time; after that, triggered stops any further counting.
 */
using UnityEngine;

namespace brivatia {
    public class Delay : MonoBehaviour
    {
        public float delay = 10;

        float timer;
        bool triggered;

        public GameObject enableAfterDelay;

        void Update()
        {
            if (triggered)
            {
                return;
            }

            timer += Time.deltaTime;

            if (timer >= delay)
            {
                triggered = true;
                if (enableAfterDelay)
                {
                    enableAfterDelay.SetActive(true);
                }
            }
        }
    }
}
