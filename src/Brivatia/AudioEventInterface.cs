/*
 * Static helpers that post, stop and call back Wwise events on the game object behind an
 * AudioObject. Each post returns the id that Wwise reports. The two PostEvent overloads reject a
 * missing audio object or game object with an error and a return of 0 rather than posting.
 */
using System;
using UnityEngine;

namespace brivatia
{
    public static class AudioEventInterface
    {
        /// <summary>
        /// Marked as flags so values combine bitwise; for example, Persist | HoldPosition is 3.
        /// </summary>
        [Flags]
        public enum DebugFlags
        {
            None = 0,
            Persist = 1,
            HoldPosition = 2,
        }

        public static uint PostEvent(AK.Wwise.Event wwiseEvent, AudioObject audioObject, DebugFlags debugFlags = DebugFlags.None)
        {
            // An audio object whose game object is gone raises an error dialog instead of reaching
            // the post below.
            if (audioObject != null && audioObject.gameObject == null)
            {
                DebugManager.PostErrorDialog("Audio PostEvent", string.Format("Post event {0} has null game object", wwiseEvent.Name), "ok", true);
                return 0;
            }

            var debugPosition = audioObject != null ? audioObject.gameObject.transform.position : Vector3.zero;
            return PostEvent(wwiseEvent, audioObject, debugFlags, debugPosition, 0.2f);
        }

        public static uint PostEvent(AK.Wwise.Event wwiseEvent, AudioObject audioObject, DebugFlags debugFlags, Vector3 debugPosition, float debugSize)
        {
            // A null audio object is logged and returns 0 rather than throwing.
            if (audioObject == null)
            {
                Debug.LogError(string.Format("AudioEventInterface.PostEvent used before it is ready - {0}", wwiseEvent.Name));
                return 0;
            }

            return wwiseEvent.Post(audioObject.gameObject);
        }

        public static uint PostEventWithCallback(AK.Wwise.Event wwiseEvent, AK.Wwise.CallbackFlags callbackFlags, AkCallbackManager.EventCallback callback, AudioObject audioObject, DebugFlags debugFlags = DebugFlags.None)
        {
            // Forwards with a null cookie.
            return PostEventWithCallback(wwiseEvent, callbackFlags, callback, null, audioObject, debugFlags);
        }

        public static uint PostEventWithCallback(AK.Wwise.Event wwiseEvent, AK.Wwise.CallbackFlags callbackFlags, AkCallbackManager.EventCallback callback, object cookie, AudioObject audioObject, DebugFlags debugFlags = DebugFlags.None)
        {
            return wwiseEvent.Post(audioObject.gameObject, callbackFlags, callback, cookie);
        }

        public static void StopEvent(AK.Wwise.Event startedEvent, AudioObject audioObject, uint startedEventId = 0)
        {
            // Stops the event on the audio object's game object with a transition time of 0 and a
            // linear curve.
            startedEvent.Stop(audioObject.gameObject, 0, AkCurveInterpolation.AkCurveInterpolation_Linear);
        }

        public static uint PostStartEvent(AK.Wwise.Event startEvent, AudioObject audioObject, DebugFlags debugFlags = DebugFlags.None)
        {
            // Always adds Persist to whatever flags the caller passed.
            return PostEvent(startEvent, audioObject, debugFlags | DebugFlags.Persist);
        }

        public static uint PostStopEvent(AK.Wwise.Event stopEvent, AudioObject audioObject)
        {
            return stopEvent.Post(audioObject.gameObject);
        }
    }
}
