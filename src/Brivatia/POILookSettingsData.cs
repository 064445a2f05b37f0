using UnityEngine;

namespace brivatia
{
	   /// <summary>
	   /// Per-POI look timing; POIBase carries one when overrideLookTimes is set.
	   /// </summary>
	   [System.Serializable]
    public class POILookSettingsData
    {
        /// <summary>
        /// How long the player looks at an POI before it has to decide to look somewhere else
        /// </summary>
        [Header("Defines how long player looks towards a POI")]
        [MinMaxAttribute(0, 16)]
        public Vector2 stareAtPOIPeriodRange = new Vector2(3.0f, 4.0f);

        /// <summary>
        /// How long the player ignores POIs after looking at POIs for a while
        /// </summary>
        [Header("Defines how long player ignores POIs after looking at POIs for a while")]
        [MinMaxAttribute(0, 16)]
        public Vector2 ignorePOIPeriodRange = new Vector2(1.0f, 2.0f);

        /// <summary>
        /// A multiplier, so 2 halves the time between POIs when scared.
        /// </summary>
        [Header("If we are scared then we look twixt POIs this much quicker")]
        public float scaredStareAroundSpeedUp = 2.0f;
    }
}
