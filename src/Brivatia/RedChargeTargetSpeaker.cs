/*
 * Speaker that, on each conduction, plays music and shows notes when the current charge power
 * matches musicFrequency, and plays static at a lower volume otherwise.
 */
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetSpeaker : RedChargeTarget_Dane
    {
        [SerializeField]
        private RedChargeWaveVisualizer wave;
        [SerializeField]
        float musicFrequency = 0.5f;
        [SerializeField]
        private GameObject musicalNotes;
        [SerializeField]
        private AudioSource musicSource;
        [SerializeField]
        private AudioClip musicClip;
        [SerializeField]
        private AudioClip staticClip;
        [SerializeField]
        float musicVolume = 1;
        [SerializeField]
        float staticVolume = 0.2f;

        public override void ConductRedPower()
        {
            base.ConductRedPower();
            // Approximate float equality, so a charge power within rounding of musicFrequency plays music.
            if (Mathf.Approximately(ProtoChargePower.currentRedChargePower, musicFrequency))
            {
                musicSource.clip = musicClip;
                musicSource.volume = musicVolume;
                musicalNotes.SetActive(true);
            }
            else
            {
                musicSource.clip = staticClip;
                musicSource.volume = staticVolume;
                musicalNotes.SetActive(false);
            }
            // Play is called only when the source is not already playing, so conducting again each
            // frame does not restart playback.
            if(!musicSource.isPlaying)
            {
                musicSource.Play();
            }
        }
    }
}
