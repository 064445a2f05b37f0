/*
 * Binds a slider to one saved setting chosen by type. On start the slider takes the saved value,
 * and each change writes the value back to the save data and calls OnSettingsUpdated(false).
 * MusicVolume and None read and write nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

namespace brivatia
{
    public class UnityMenuItemActionOnSliderGameValue : UnityMenuItemActionOnSlider
    {
        public enum eType
        {
            None,

            SoundVolume,
            MusicVolume,
            GammaBrightness,
            MasterVolume,
        }

        public eType type;

        private PlatformSettings m_PlatformSettings;

        protected override void OnStart()
        {
            base.OnStart();
            // Runs inside the base Start before hasInitialised is set, so loading the saved value
            // plays no slider sound.
            ResetToSavedValue();
        }

        protected override void OnValueChanged(float value)
        {
            // The base call plays the move sound once initialised, and the save write follows for
            // each handled type.
            base.OnValueChanged(value);
            switch (type)
            {
                case eType.SoundVolume:
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().soundVolume = value;
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                    break;
                case eType.GammaBrightness:
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().brightnessValue = value;
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                    break;
                case eType.MasterVolume:
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().masterVolume = value;
                    AppManagerSomerville.singleton.platformManager.GetSaveManager().OnSettingsUpdated(false);
                    break;

                case eType.MusicVolume:
                    break;
            }
        }

        public void ResetToSavedValue()
        {
            // Being public, this can also pull the slider back to the stored value after start;
            // assigning value may raise onValueChanged, which writes the same value back.
            if (!button) return;

            switch (type)
            {
                case eType.SoundVolume:
                    button.value = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().soundVolume;
                    break;
                case eType.GammaBrightness:
                    button.value = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().brightnessValue;
                    break;
                case eType.MasterVolume:
                    button.value = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData().masterVolume;
                    break;

                case eType.MusicVolume:
                    break;
            }
        }
    }
}
