/*
 * Binds runtime callbacks to timeline signals through two static registries.
 * RegisterTimelineSignalTrack records which track and director emit a given signal asset.
 * RegisterSignal adds a SignalReceiver, keyed by guid, to the manager's game object and binds it
 * to the recorded track. The track must be registered first; otherwise the receiver is created but
 * left unbound.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Events;
using Brivatia;

namespace brivatia
{
public class TimelineSignalManager : MonoBehaviour 
{
    /// <summary>
    /// Holds one receiver per guid; registering a guid that is already present is ignored.
    /// </summary>
    static Dictionary<System.Guid, SignalReceiver> m_RegisteredSignalReceivers = new Dictionary<System.Guid, SignalReceiver>();

    /// <summary>
    /// The first registration for an asset wins, and later ones are ignored.
    /// </summary>
    static Dictionary<SignalAsset, SignalData> m_RegisteredTimelineSignalEmitters = new Dictionary<SignalAsset, SignalData>();

    public struct SignalData
    {
        public SignalData(SignalTrack track, UnityEngine.Playables.PlayableDirector director)
        {
            Track = track;
            Director = director;
        }

        public SignalTrack Track;

        public UnityEngine.Playables.PlayableDirector Director;
    }

    public static void RegisterSignal(System.Guid guid, SignalAsset signalAsset, UnityAction signalAction)
    {
        if (!m_RegisteredSignalReceivers.ContainsKey(guid))
        {
            // With no manager available nothing is recorded, so the same guid can be registered
            // again later.
            var timelineSignalManager = AppManagerSomerville.singleton.gameStatus.timelineSignalManager;
            if (timelineSignalManager)
            {
                var unityEvent = new UnityEvent();
                unityEvent.AddListener(signalAction);
			    var signalReceiver = timelineSignalManager.gameObject.AddComponent<SignalReceiver>();
                signalReceiver.AddReaction(signalAsset, unityEvent);
                // The receiver is stored before the director check, so with a null director it
                // stays registered but unbound.
                m_RegisteredSignalReceivers.Add(guid, signalReceiver);


                SignalData data = new SignalData();
                if (m_RegisteredTimelineSignalEmitters.TryGetValue(signalAsset, out data))
                {
                    if(data.Director == null)
                    {
                        DebugManager.PostErrorDialog("TimelineSignalManager error", $"Director is null {signalAsset.name}", "ok", true);
                        return;
                    }

                    // When several guids share one asset, each binding replaces the previous one,
                    // so the latest receiver is the one bound to that track.
                    data.Director.SetGenericBinding(data.Track, signalReceiver);
                }
            }
        }
    }

    public static void UnRegisterSignal(System.Guid guid)
    {
        if (m_RegisteredSignalReceivers.TryGetValue(guid, out var signalReceiver))
        {
            // Unity destroys the component at the end of the frame, but the guid is freed at once
            // for re-registration.
            Destroy(signalReceiver);
            m_RegisteredSignalReceivers.Remove(guid);
        }
    }
    
    public static void RegisterTimelineSignalTrack(SignalAsset asset, SignalTrack track, UnityEngine.Playables.PlayableDirector director)
    {
        if (!m_RegisteredTimelineSignalEmitters.ContainsKey(asset))
        {   
            m_RegisteredTimelineSignalEmitters.Add(asset, new SignalData(track, director));
        }
    }

    public static void UnRegisterTimelineSignalTrack(SignalAsset asset)
    {
        // Existing receivers keep their director binding; removal only affects later
        // RegisterSignal calls.
        m_RegisteredTimelineSignalEmitters.Remove(asset);
    }
}
}
