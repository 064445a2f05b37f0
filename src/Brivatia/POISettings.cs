/*
 * Holds look-timing values for the inspector; OnValidate copies them into the hidden lookSettings
 * object, so other code can read them as one POILookSettingsData.
 */
using UnityEngine;

namespace brivatia
{
    public class POISettings : MonoBehaviour
    {
        [Header("Defines how long player looks towards a POI")] [MinMaxAttribute(0, 16)]
        public Vector2 stareAtPOIPeriodRange = new Vector2(3.0f, 4.0f);

        [Header("Defines how long player ignores POIs after looking at POIs for a while")]
        [MinMaxAttribute(0, 16)]
        public Vector2 ignorePOIPeriodRange = new Vector2(1.0f, 2.0f);

        [Header("If we are scared then we look twixt POIs this much quicker")]
        public float scaredStareAroundSpeedUp = 8.0f;

        [HideInInspector] public POILookSettingsData lookSettings;

        
        /// <summary>
        /// OnValidate runs only in the editor, when values load or change, so lookSettings keeps
        /// whatever was last serialized.
        /// </summary>
        private void OnValidate()
        {
            lookSettings.stareAtPOIPeriodRange = stareAtPOIPeriodRange;
            lookSettings.ignorePOIPeriodRange = ignorePOIPeriodRange;
            lookSettings.scaredStareAroundSpeedUp = scaredStareAroundSpeedUp;
        }
    }
}
