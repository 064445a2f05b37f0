/*
 * Watches the TargetBase components under this object and re-enables each disabled one after
 * reenablePeriod. If all of them are disabled at the same time, it activates
 * enabledOnAllTargetsDestroyed and switches itself off. Targets are collected on the first frame
 * the game and main player are ready, retrying until at least one is found. Timers are kept per
 * target index, in parallel with the target list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class MultiTargetEnabler : MonoBehaviour
    {
        bool initialised;
        List<TargetBase> targets;

        public float reenablePeriod = 10.0f;
        public GameObject enabledOnAllTargetsDestroyed;

        List<float> timers;
        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady == false)
                return;

            if(!initialised)
            {
                targets = new List<TargetBase>();
                targets.AddRange(GetComponentsInChildren<TargetBase>());

                if (targets.Count > 0)
                    initialised = true;
                return;
            }

            float deltaTime = Time.deltaTime;

            if (timers == null)
            {
                timers = new List<float>();
                foreach (TargetBase b in targets)
                {
                    timers.Add(0);
                }
            }

            // wait till all targets destroyed then counter reenable
            int currentTotalTargets = 0;
            for (int i = 0; i < timers.Count; i++)
            {
                // Destroyed targets are skipped and not counted, so they cannot keep the group
                // alive.
                if (targets[i])
                {
                    TargetBase targBase = targets[i];
                    if (targBase.enabled == true) // is it not destroyed? - well its still enabled
                    {
                        currentTotalTargets++;
                        timers[i] = 0;
                        continue;
                    }

                    timers[i] += deltaTime;
                    if (timers[i] >= reenablePeriod)
                    {
                        targBase.enabled = true;
                        timers[i] = 0;
                    }
                }
            }

            // Example with three targets and a 10-second period: the group completes only if all
            // three are disabled in the same frame, before the first target shot comes back.
            if (currentTotalTargets == 0)
            {
                if (enabledOnAllTargetsDestroyed)
                {
                    enabledOnAllTargetsDestroyed.SetActive(true);
                }
                this.enabled = false;
                return;
            }
        }
    }
}
