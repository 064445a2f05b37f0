/*
 * Holds the listener references set in the inspector, including the default and cinematic
 * listeners, and exposes the instance from Awake until Destroy clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class AudioListenerManager : MonoBehaviour
    {
        public static AudioListenerManager? instance { get; private set; }

        /// <summary>
        /// The list is filled by hand in the inspector; nothing in this class adds listeners to it.
        /// </summary>
        [Header("All Listeners")]
        [InspectorNote("Make sure you reference all the listeners the game could have here, or weird stuff will happen.")]
        public List<AudioListener> listeners = new List<AudioListener>();

        [Header("Default listener")]
        [InspectorNote("The listener that sounds will default to being heard by when the game starts.")]
        public AudioListener defaultListener;

        [InspectorNote("The listener that is most relevant to a cinematic perspective - used by sounds where the listener should be camera located.")]
        public AudioListener cinematicListener;

        public AudioListener? spatialAudioListener { get; private set; }

        public void RemoveSpatialAudioListener()
        {
        }

        public void Awake()
        {
            instance = this;
        }

        public void OnStart()
        {
        }


        /// <summary>
        /// Destroy is a plain method, not Unity's OnDestroy message, so the instance stays set
        /// until something calls it.
        /// </summary>
        public void Destroy()
        {
            instance = null;
        }

        public void OnUpdate()
        {
        }
    }
}
