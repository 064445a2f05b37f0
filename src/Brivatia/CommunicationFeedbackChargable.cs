/*
 * Mirrors a drone core's current power as one of three charge modes and switches configured
 * objects and particle systems to match. Each frame Update maps the power to eMode and restarts a
 * timer whenever the mode changes. It then walks the visuals list: an entry's enable object turns
 * on and its particles run when the mode is in its activeModes, while its disable object takes the
 * opposite state. When objNeedToBeActive is assigned, that object's hierarchy state gates the
 * visuals in place of the delay timer.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

namespace brivatia
{
    public class CommunicationFeedbackChargable : InteractionFeedbackBase
    {
        public enum eMode { None, ChargeBlue, ChargeRed, ChargePurple }

        [System.Serializable]
        public class VisualsSetup
        {
            /// <summary>
            /// Modes in which this entry counts as wanted; the None mode matches only if None
            /// itself is listed.
            /// </summary>
            public List<eMode> activeModes;
            /// <summary>
            /// Lets data saved under the old field name load into this field.
            /// </summary>
            [FormerlySerializedAs("gameObject")]
            public GameObject enable;
            public GameObject disable;
            public ParticleSystem playParticles;
        }

        public EntityComponentDroneCore DroneCommunicationState; // intent to be ok for individuals to be null at the minute 
        /// <summary>
        /// Seconds the mode must stay unchanged before the visuals follow it; used only when
        /// objNeedToBeActive is unset.
        /// </summary>
        public float delay;
        /// <summary>
        /// Time the current mode has held, reset to zero on the frame the mode changes.
        /// </summary>
        float delayTimer;

        [Header("InteractionItem or InteractionItem Spawner etc")]
        [Header("Add object if scipt only should be playing when object is enabled")]
        public GameObject objNeedToBeActive;

        public List<VisualsSetup> visuals;
        /// <summary>
        /// Mode from the previous frame, compared each frame to detect a change.
        /// </summary>
        eMode previousMode;

        void Awake()
        {

        }

        void Update()
        {
            // Stays None while the game or main player is not ready, so the visuals fall back to
            // their None configuration.
            eMode current_mode = eMode.None;

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // With no drone core assigned the frame ends here, leaving both the visuals and
                // the timer untouched.
                if (DroneCommunicationState == null)
                    return;

                // Unity's implicit bool also rejects a destroyed core; any power other than the
                // three charges leaves the mode at None.
                if (DroneCommunicationState)
                {
                    switch (DroneCommunicationState.currentPower)
                    {
                        case CommunicationSequence.Power.BlueCharge:
                            {
                                current_mode = eMode.ChargeBlue;
                                break;
                            }

                        case CommunicationSequence.Power.RedCharge:
                            {
                                current_mode = eMode.ChargeRed;
                                break;
                            }

                        case CommunicationSequence.Power.PurpleCharge:
                            {
                                current_mode = eMode.ChargePurple;
                                break;
                            }

                    }
                }
             
            }
	
            // Example: with delay 0.5, a switch from None to ChargeBlue zeroes the timer, and the
            // visuals keep showing None for about half a second before turning on.
            if (previousMode != current_mode)
            {
                previousMode = current_mode;
                delayTimer = 0f;
            }
            else
            {
                delayTimer += Time.deltaTime;
            }

            if (objNeedToBeActive)
            {
                // assumes interaction doesnt exists instantly, hence the item spawner object for fabricated metal
                for (int i = 0; i < visuals.Count; ++i)
                {
                    VisualsSetup visual = visuals[i];

                    // While the gating object is inactive, every entry is forced off whatever the
                    // mode.
                    if (objNeedToBeActive.activeInHierarchy)
                    {
                        bool isWanted = visual.activeModes.Contains(current_mode);
                        
                        Utils.EnsureActive(visual.enable, isWanted);
                        Utils.EnsureActive(visual.disable, !isWanted);

                        UpdateParticleSystem(visual.playParticles, isWanted);
                    } else
                    {
                        Utils.EnsureActive(visual.enable, false);
                        Utils.EnsureActive(visual.disable, true);

                        UpdateParticleSystem(visual.playParticles, false);
                    }
                }
            }
            else
            {
                // With delay 0 this passes on the very frame the mode changes, because the timer
                // is then 0.
                if (delayTimer >= delay)
                {
                    for (int i = 0; i < visuals.Count; ++i)
                    {
                        VisualsSetup visual = visuals[i];

                        bool isWanted = visual.activeModes.Contains(current_mode);

                        Utils.EnsureActive(visual.enable, isWanted);
                        Utils.EnsureActive(visual.disable, !isWanted);

                        UpdateParticleSystem(visual.playParticles, isWanted);
                    }
                }
            }
        }

        /// <summary>
        /// Calls Play or Stop only when the state must change, so a running system is not restarted
        /// each frame; an unassigned system is ignored.
        /// </summary>
        public void UpdateParticleSystem(ParticleSystem particleSystem, bool isWanted)
        {
            if (particleSystem)
            {
                if (!isWanted && particleSystem.isPlaying)
                {
                    particleSystem.Stop();
                }
                else if (isWanted && !particleSystem.isPlaying)
                {
                    particleSystem.Play();
                }
            }
        }
    }
}
