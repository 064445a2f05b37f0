/*
 * Posts a connected or disconnected Wwise event on this object's audio object when the sibling
 * PlacementGoal raises the matching UnityEvent. Start registers the audio object and adds both
 * listeners. OnDestroy unregisters it and nulls the reference. The listeners stay attached, so the
 * null checks in the handlers are what keep them from posting afterwards.
 */
using AK.Wwise;
using UnityEngine;
using Brivatia;
using AudioEvent = AK.Wwise.Event;

namespace brivatia
{
    /// <summary>
    /// Sound for a PlacementGoal connecting and disconnecting.
    /// </summary>
    public class PlacementGoalAudio : MonoBehaviour
    {
        [Header("Event that plays back when the placement is connected.")]
        public AK.Wwise.Event ConnectedEvent;

        [Header("Event that plays back when the placement is disconnected.")]
        public AK.Wwise.Event DisconnectedEvent;


        PlacementGoal placementGoal;

        AudioObject audioObject;


        void Start()
        {
            audioObject = AudioObjectManager.Register(gameObject);
            // Requires a PlacementGoal on the same GameObject. The two lines after this
            // dereference it directly.
            placementGoal = GetComponent<PlacementGoal>();
            placementGoal.OnConnected.AddListener(OnConnected);
            placementGoal.OnDisconnected.AddListener(OnDisconnected);
        }

        void OnDestroy()
        {
            AudioObjectManager.Unregister(gameObject);
            audioObject = null;
        }

        void OnConnected()
        {
            if (audioObject != null)
            {
                AudioEventInterface.PostEvent(ConnectedEvent, audioObject);
            }
        }

        void OnDisconnected()
        {
            if (audioObject != null)
            {
                AudioEventInterface.PostEvent(DisconnectedEvent, audioObject);
            }
        }
    }
}
