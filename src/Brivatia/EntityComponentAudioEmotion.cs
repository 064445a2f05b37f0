/*
 * Holds a per-entity table of emotion-specific audio settings (breathing switch, tiredness limits,
 * power audio overrides) together with the entity's current emotion. When the owner is
 * initialised, the component registers the owner's audio object, builds a map from emotion to
 * details, and gives every power audio entry that shared object. SetEmotion changes the current
 * emotion and raises emotionChanged with the matching details. A reset returns the emotion to
 * None, and owner destruction unregisters the audio object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class EntityComponentAudioEmotion : EntityComponent
    {
        [Serializable]
        public class AudioEmotionDetails
        {
            [Header("Setup")]
            public AudioEmotion emotion;

            [Header("Breathing")]
            public AK.Wwise.Switch breathingEmotionSwitch;

            [Tooltip("Ensure tiredness cannot drop below this threshold during this emotion")]
            [Range(0.0f, 100.0f)]
            public float minTirednessOverride;

            [Tooltip("Ensure tiredness cannot rise above this threshold during this emotion")]
            [Range(0.0f, 100.0f)]
            public float maxTirednessOverride = 100.0f;

            [Tooltip("Should walking be considered high energy? " +
                     "For characters that might get puffed a lil easier, or don't run")]
            public bool walkingIsHighEnergy = false;

            [Header("Power Audio")]
            public bool overrideBluePower = false;
            public EntityComponentChargePowerAudio.ChargePowerAudio bluePowerAudio;

            [Space]
            public bool overrideRedPower = false;
            public EntityComponentChargePowerAudio.ChargePowerAudio redPowerAudio;

            [Space]
            public bool overridePurplePower = false;
            public EntityComponentChargePowerAudio.ChargePowerAudio purplePowerAudio;
        }

        /// <summary>
        /// Each emotion may appear only once, because Dictionary.Add throws on a duplicate key when
        /// the map is built.
        /// </summary>
        public AudioEmotionDetails[] emotions;

        public AudioEmotion currentEmotion { get; private set; }

        public AudioEmotionDetails currentEmotionDetails
        {
            get
            {
                // Any emotion other than None must have an entry in emotions, or the dictionary
                // indexer throws.
                if (currentEmotion != AudioEmotion.None)
                {
                    return emotionToDetailsMap[currentEmotion];
                }

                return null;
            }
        }

        private Dictionary<AudioEmotion, AudioEmotionDetails> emotionToDetailsMap;

        private AudioObject audioObject;
        
        public event Action<AudioEmotionDetails> emotionChanged;

        public void SetEmotion(AudioEmotion audioEmotion)
        {
            // Setting the same emotion again raises no event.
            if (audioEmotion == currentEmotion)
            {
                return;
            }

            currentEmotion = audioEmotion;

            // Listeners receive null when the emotion is None.
            emotionChanged?.Invoke(currentEmotionDetails);
        }

        public override void OnOwnerInitialised(EntityBase _owner)
        {
            base.OnOwnerInitialised(_owner);

            // Set directly, so no emotionChanged event is raised for the starting emotion.
            currentEmotion = AudioEmotion.Calm;

            audioObject = AudioObjectManager.Register(owner.gameObject);

            emotionToDetailsMap = new Dictionary<AudioEmotion, AudioEmotionDetails>(emotions.Length);

            for (int i = 0; i < emotions.Length; i++)
            {
                var emotion = emotions[i];
                emotionToDetailsMap.Add(emotion.emotion, emotion);

                // All three power audio entries share the owner's audio object, whether or not
                // their override flag is set.
                emotion.bluePowerAudio.audioObject = audioObject;
                emotion.redPowerAudio.audioObject = audioObject;
                emotion.purplePowerAudio.audioObject = audioObject;
            }
        }

        public override void OnReset()
        {
            base.OnReset();

            // Goes through SetEmotion so listeners hear the change to None, unless the emotion was
            // already None.
            SetEmotion(AudioEmotion.None);
        }

        public override void OnOwnerDestroyed()
        {
            base.OnOwnerDestroyed();

            if (audioObject != null)
            {
                AudioObjectManager.Unregister(audioObject.gameObject);
                audioObject = null;
            }
        }
    }
}
