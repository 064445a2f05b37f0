/*
 * Plays a communication sequence as a timed series of power steps. PlaySequence starts at step
 * zero, and in PlayingSequence mode each OnUpdate moves to the next step once the current step's
 * hold time expires, returning to Idle after the last step. Idle mode and Stop both set the power
 * to None, and SetPower only records the new value.
 */
using UnityEngine;
namespace brivatia
{
    public class EntityComponentStalkerCore : EntityComponent
    {
        public enum eMode
        {
            None,
            Idle,
            PlayingSequence
        }

        /// <summary>
        /// Starts Idle, so updates keep the power at None until a sequence is played.
        /// </summary>
        public eMode MasterMode { get; set; } = eMode.Idle;
        public CommunicationSequence CurrentSequence { get; private set; }

        public float tickDuration = 0.2f;

        CommunicationSequence.Power currentPower;

        private float timeSinceDebugWanted = 999.0f;
        
        
        float timer;
        int index;
        public override void OnUpdate(float elapsed)
        {
            switch (MasterMode)
            {
                case eMode.Idle:
                {
                    SetPower(CommunicationSequence.Power.None);
                    break;
                }
                case eMode.PlayingSequence:
                {
                    timer += Time.deltaTime;
                    // Each step holds for tickDuration plus 0.75 tick per unit of its duration
                    // entry: with 0.2 and a duration of 2, the step lasts over 0.5 seconds.
                    // durations must have an entry for every step in sequence.
                    if (timer > tickDuration + (CurrentSequence.durations[index] * tickDuration * 0.75f))
                    {
                        timer = 0.0f;
                        index++;
                        if (index >= CurrentSequence.sequence.Length)
                        {
                            MasterMode = eMode.Idle;
                            SetPower(CommunicationSequence.Power.None);
                        }
                        else
                        {
                            SetPower(CurrentSequence.sequence[index]);
                        }
                    }
                    break;
                }
            }
        }

        public void PlaySequence(CommunicationSequence powerSequence)
        {
            timeSinceDebugWanted = 0.0f;
            CurrentSequence = powerSequence;
            index = 0;
            timer = 0.0f;
            MasterMode = eMode.PlayingSequence;
            // The sequence needs at least one step.
            SetPower(CurrentSequence.sequence[0]);
        }

        public void Stop()
        {
            MasterMode = eMode.Idle;
            SetPower(CommunicationSequence.Power.None);
        }
        public bool IsPlaying()
        {
            return MasterMode == eMode.PlayingSequence;
        }
        public void SetPower(CommunicationSequence.Power newPower)
        {
            if (currentPower != newPower)
            {
                currentPower = newPower;  
            }
        }


    }
}
