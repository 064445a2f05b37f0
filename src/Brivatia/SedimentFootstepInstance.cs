/*
 * Accumulates frame delta time into Age, so Age stops growing while this component is disabled.
 */
using UnityEngine;

namespace brivatia
{
    public class SedimentFootstepInstance: MonoBehaviour
    {
        public AICleanerTarget cleanerTarget;
        public float Age { get; protected set; }

        void Update()
        {
            float deltaTime = Time.deltaTime;
            Age += deltaTime;
        }
    }
}
