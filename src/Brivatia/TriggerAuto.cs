/*
 * Fires the trigger components once each time IsTriggerEnabled becomes true. It re-arms only after
 * IsTriggerEnabled turns false again, so the latch keeps it from firing every frame.
 */
using UnityEngine;

namespace brivatia
{
    public class TriggerAuto : TriggerBase
    {
        bool triggeredLatch;

        void Update()
        {
            if (AppManagerSomerville.IsGameReady == false)
                return;

            bool triggerEnabled = IsTriggerEnabled();

            if (triggerEnabled && !triggeredLatch)
            {
                DoTriggerComponents();
                triggeredLatch = true;
            }

            if (triggerEnabled == false)
            {
                triggeredLatch = false;
            }
        }
    }
}
