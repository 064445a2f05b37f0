/*
 * Asset created from the Audio menu that names a Wwise event to play from animation and flags
 * whether it interrupts a breathing sequencer.
 */
using UnityEngine;
using AK.Wwise;

namespace brivatia
{
    [CreateAssetMenu(fileName = "AudioAnimationEvent", menuName = "Audio/Audio Animation Event Data")]
    public class AudioAnimationEventData : ScriptableObject
    {
        public AK.Wwise.Event audioEvent;

        [Tooltip("If there is a Breathing component present on the object, this event will interrupt the sequencer and cue itself up. The breath sequencer will not resume until this event has finished.")]
        public bool interruptsBreathSequencer = false;
    }
}
