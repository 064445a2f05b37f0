/*
 * Requests sequence changes without user input once per enable. OnEnable rearms a flag, and the
 * next Update disarms it and, depending on mode, stops the listed controllers and then requests
 * the start of one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Every so often you would like an animation to run without user intervention.
    /// This component does that for you.
    /// </summary>
    public class BrivatiaSequenceTrigger : MonoBehaviour
    {
        public enum eMode
        {
            None,
            TriggerOnceWhenFirstActive,
            TriggerEveryTimeEnabled,
        }

        /// <summary>
        /// TriggerOnceWhenFirstActive fires only while triggerCount is 0; TriggerEveryTimeEnabled
        /// fires after every enable.
        /// </summary>
        public eMode mode = eMode.TriggerOnceWhenFirstActive;
        bool canExecute = true;
        public BrivatiaSequenceController startThisSequence;
        public List< BrivatiaSequenceController> stopTheseSequences;
 
        int triggerCount;

        private void OnEnable()
        {
            canExecute = true;
        }

        void Update()
        {
            if (canExecute)
            {
                // Disarmed before the switch, so mode None also uses up the arming without
                // triggering.
                canExecute = false;
                switch (mode)
                {
                    case eMode.TriggerOnceWhenFirstActive:
                        {
                            if (triggerCount == 0)
                            {
                                DoTrigger();
                            }
                        }
                        break;
                    case eMode.TriggerEveryTimeEnabled:
                        {
                            DoTrigger();
                        }
                        break;
            }
            }
        }




        void DoTrigger()
        {
            triggerCount++;
            // Stops are requested first. They only affect controllers currently running, and the
            // start request is handled in the started controller's next update.
            for (int i = 0; i < stopTheseSequences.Count; i++)
            {
                if (stopTheseSequences[i])
                {
                    stopTheseSequences[i].RequestStopPlaying();
                }
            }
            if(startThisSequence)
            {
                startThisSequence.RequestStartPlaying();
            }
        }
    }
}
