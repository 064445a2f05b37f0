/*
 * Toggles the target objects on and off on a random rhythm, keeping the invert objects in the
 * opposite state. Each phase lasts a random time drawn from the active or inactive range.
 */
using UnityEngine;

namespace brivatia
{
    public class IntermittentEnabling : MonoBehaviour
    {
        [SerializeField] private GameObject[] targetObjects;
        [SerializeField] private MinMax activePeriod = new MinMax(.5f,1);
        [SerializeField] private MinMax inactivePeriod = new MinMax(.5f,1);
        [SerializeField,Tooltip("These objects will be active when the targets are inactive and vice versa")] private GameObject[] invertObjects;

        /// <summary>
        /// Seconds spent in the current phase, compared against currentP, the length drawn for that
        /// phase.
        /// </summary>
        private float t;
        private float currentP;

        private bool currentActive;

        private void Update() {
            // On the first frame both are zero, so the toggle fires at once. It turns the targets
            // on and the invert objects off.
            if(t>=currentP)
            {
                currentActive = !currentActive;
                currentP = (currentActive?activePeriod.Random():inactivePeriod.Random());

                foreach(var go in targetObjects)
                    go.SetActive(currentActive);

                foreach(var go in invertObjects)
                    go.SetActive(!currentActive);
                
                // The toggle frame adds no time, so a phase lasts at least its drawn length.
                t = 0;
            }
            else
                t += Time.deltaTime;
        }
    }
}
