// Stands in for the Wwise sound engine (AkSoundEngine): a sound engine with no output. Posting a valid event returns
// a new playing ID (never 0) and records the event as playing on its game object; it "plays" for
// StandInEventDuration seconds of real time (0 by default: it ends at the engine's next tick). The engine ticks once
// a frame from a hidden updater (LateUpdate, as the integration renders audio), and on each tick delivers the
// callbacks that were asked for: AK_Duration for events that started, AK_EndOfEvent for events that ended or were
// stopped. RTPC values (global and per game object), states and switches are kept and read back. Rooms, portals,
// positions and sends are accepted and kept. What reached the engine can be read with PostedEvents (the recent
// posts), GetState, GetSwitch and GetRTPCValue.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static partial class AkSoundEngine
{
    public const uint AK_INVALID_PLAYING_ID = 0;
    public const uint AK_INVALID_UNIQUE_ID = 0;

    /// <summary>Stand-in setting: how long, in seconds, a posted event plays before it ends (0: it ends at the next tick).</summary>
    public static float StandInEventDuration = 0f;

    /// <summary>How many posts PostedEvents remembers (the oldest are dropped first).</summary>
    private const int k_MaxPostedEvents = 1024;

    /// <summary>One post that reached the engine (stand-in record).</summary>
    public sealed class PostedEvent
    {
        public uint PlayingId;
        public uint EventId;
        public string EventName;
        public GameObject GameObject;
        /// <summary>Time.frameCount when it was posted.</summary>
        public int Frame;
        public bool IsPlaying;

        internal uint callbackFlags;
        internal AkCallbackManager.EventCallback callback;
        internal object cookie;
        internal float endTime;
        internal bool durationSent;

        public override string ToString()
        {
            return string.Format("#{0} {1} ({2}) on {3}, frame {4}{5}", PlayingId, EventName, EventId, GameObject != null ? GameObject.name : "(global)", Frame, IsPlaying ? ", playing" : "");
        }
    }

    private static uint s_NextPlayingId = 1;
    private static float s_EngineTime;
    private static readonly List<PostedEvent> s_Posted = new List<PostedEvent>();
    private static readonly List<PostedEvent> s_Playing = new List<PostedEvent>();
    private static readonly Dictionary<uint, float> s_GlobalRtpc = new Dictionary<uint, float>();
    private static readonly Dictionary<GameObject, Dictionary<uint, float>> s_ObjectRtpc = new Dictionary<GameObject, Dictionary<uint, float>>();
    private static readonly Dictionary<uint, uint> s_States = new Dictionary<uint, uint>();
    private static readonly Dictionary<GameObject, Dictionary<uint, uint>> s_Switches = new Dictionary<GameObject, Dictionary<uint, uint>>();
    private static GameObject s_Updater;

    /// <summary>The recent posts, oldest first.</summary>
    public static IReadOnlyList<PostedEvent> PostedEvents
    {
        get { return s_Posted; }
    }

    /// <summary>The Wwise short ID of a name: the 32-bit FNV-1 hash of its lower-cased characters.</summary>
    public static uint GetIDFromString(string in_pszString)
    {
        if (string.IsNullOrEmpty(in_pszString))
        {
            return AK_INVALID_UNIQUE_ID;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(in_pszString.ToLowerInvariant());
        uint hash = 2166136261u;
        foreach (byte b in bytes)
        {
            hash *= 16777619u;
            hash ^= b;
        }
        return hash;
    }

    internal static uint Post(uint eventId, string eventName, GameObject gameObject, uint callbackFlags, AkCallbackManager.EventCallback callback, object cookie)
    {
        EnsureUpdater();
        PostedEvent posted = new PostedEvent();
        posted.PlayingId = s_NextPlayingId++;
        if (s_NextPlayingId == AK_INVALID_PLAYING_ID)
        {
            s_NextPlayingId = 1;
        }
        posted.EventId = eventId;
        posted.EventName = eventName;
        posted.GameObject = gameObject;
        posted.Frame = Time.frameCount;
        posted.IsPlaying = true;
        posted.callbackFlags = callbackFlags;
        posted.callback = callback;
        posted.cookie = cookie;
        posted.endTime = s_EngineTime + Mathf.Max(0f, StandInEventDuration);
        s_Playing.Add(posted);
        s_Posted.Add(posted);
        if (s_Posted.Count > k_MaxPostedEvents)
        {
            s_Posted.RemoveAt(0);
        }
        return posted.PlayingId;
    }

    /// <summary>Stops the playing instances of an event on a game object; their end callbacks follow on the next tick.</summary>
    internal static void StopEvent(uint eventId, GameObject gameObject)
    {
        foreach (PostedEvent playing in s_Playing)
        {
            if (playing.EventId == eventId && playing.GameObject == gameObject)
            {
                playing.endTime = s_EngineTime;
            }
        }
    }

    public static void ExecuteActionOnPlayingID(AkActionOnEventType in_ActionType, uint in_playingID)
    {
        if (in_ActionType != AkActionOnEventType.AkActionOnEventType_Stop)
        {
            return;
        }
        foreach (PostedEvent playing in s_Playing)
        {
            if (playing.PlayingId == in_playingID)
            {
                playing.endTime = s_EngineTime;
            }
        }
    }

    /// <summary>One engine tick: time moves on by the frame's real time, then due callbacks are delivered.</summary>
    internal static void Tick(float deltaTime)
    {
        s_EngineTime += Mathf.Max(0f, deltaTime);
        PostedEvent[] playing = s_Playing.ToArray();
        foreach (PostedEvent posted in playing)
        {
            if (!posted.durationSent)
            {
                posted.durationSent = true;
                if ((posted.callbackFlags & (uint)AkCallbackType.AK_Duration) != 0 && posted.callback != null)
                {
                    AkDurationCallbackInfo info = new AkDurationCallbackInfo();
                    info.playingID = posted.PlayingId;
                    info.eventID = posted.EventId;
                    info.fDuration = Mathf.Max(0f, StandInEventDuration) * 1000f;
                    posted.callback(posted.cookie, AkCallbackType.AK_Duration, info);
                }
            }
        }
        foreach (PostedEvent posted in playing)
        {
            if (posted.IsPlaying && posted.endTime <= s_EngineTime)
            {
                posted.IsPlaying = false;
                s_Playing.Remove(posted);
                if ((posted.callbackFlags & (uint)AkCallbackType.AK_EndOfEvent) != 0 && posted.callback != null)
                {
                    AkEventCallbackInfo info = new AkEventCallbackInfo();
                    info.playingID = posted.PlayingId;
                    info.eventID = posted.EventId;
                    posted.callback(posted.cookie, AkCallbackType.AK_EndOfEvent, info);
                }
            }
        }
    }

    private static void EnsureUpdater()
    {
        if (s_Updater != null)
        {
            return;
        }
        s_Updater = new GameObject("AkSoundEngine (stand-in)");
        s_Updater.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(s_Updater);
        s_Updater.AddComponent<AkSoundEngineUpdater>();
    }

    // RTPCs

    public static AKRESULT SetRTPCValue(uint in_rtpcID, float in_value)
    {
        s_GlobalRtpc[in_rtpcID] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(uint in_rtpcID, float in_value, GameObject in_gameObjectID)
    {
        if (in_gameObjectID == null)
        {
            return SetRTPCValue(in_rtpcID, in_value);
        }
        Dictionary<uint, float> values;
        if (!s_ObjectRtpc.TryGetValue(in_gameObjectID, out values))
        {
            values = new Dictionary<uint, float>();
            s_ObjectRtpc[in_gameObjectID] = values;
        }
        values[in_rtpcID] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT ResetRTPCValue(uint in_rtpcID)
    {
        s_GlobalRtpc.Remove(in_rtpcID);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT ResetRTPCValue(uint in_rtpcID, GameObject in_gameObjectID)
    {
        if (in_gameObjectID == null)
        {
            return ResetRTPCValue(in_rtpcID);
        }
        Dictionary<uint, float> values;
        if (s_ObjectRtpc.TryGetValue(in_gameObjectID, out values))
        {
            values.Remove(in_rtpcID);
        }
        return AKRESULT.AK_Success;
    }

    /// <summary>
    /// Reads an RTPC value. io_rValueType (an AkRTPCValue_type) says where to look: the game object's value, else
    /// the global one, else the default (0, as the engine has no project data); on return it says where the value
    /// came from.
    /// </summary>
    public static AKRESULT GetRTPCValue(uint in_rtpcID, GameObject in_gameObjectID, uint in_playingID, out float out_rValue, ref int io_rValueType)
    {
        AkRTPCValue_type wanted = (AkRTPCValue_type)io_rValueType;
        Dictionary<uint, float> values;
        if (wanted != AkRTPCValue_type.RTPCValue_Global && in_gameObjectID != null
            && s_ObjectRtpc.TryGetValue(in_gameObjectID, out values) && values.TryGetValue(in_rtpcID, out out_rValue))
        {
            io_rValueType = (int)AkRTPCValue_type.RTPCValue_GameObject;
            return AKRESULT.AK_Success;
        }
        if (s_GlobalRtpc.TryGetValue(in_rtpcID, out out_rValue))
        {
            io_rValueType = (int)AkRTPCValue_type.RTPCValue_Global;
            return AKRESULT.AK_Success;
        }
        out_rValue = 0f;
        io_rValueType = (int)AkRTPCValue_type.RTPCValue_Default;
        return AKRESULT.AK_Success;
    }

    // States and switches

    internal static AKRESULT SetState(uint in_stateGroup, uint in_state)
    {
        s_States[in_stateGroup] = in_state;
        return AKRESULT.AK_Success;
    }

    /// <summary>The current state of a state group (AK_INVALID_UNIQUE_ID if none was set).</summary>
    public static AKRESULT GetState(uint in_stateGroup, out uint out_rState)
    {
        if (s_States.TryGetValue(in_stateGroup, out out_rState))
        {
            return AKRESULT.AK_Success;
        }
        out_rState = AK_INVALID_UNIQUE_ID;
        return AKRESULT.AK_Success;
    }

    internal static AKRESULT SetSwitch(uint in_switchGroup, uint in_switchState, GameObject in_gameObjectID)
    {
        if (in_gameObjectID == null)
        {
            return AKRESULT.AK_Fail;
        }
        Dictionary<uint, uint> switches;
        if (!s_Switches.TryGetValue(in_gameObjectID, out switches))
        {
            switches = new Dictionary<uint, uint>();
            s_Switches[in_gameObjectID] = switches;
        }
        switches[in_switchGroup] = in_switchState;
        return AKRESULT.AK_Success;
    }

    /// <summary>The switch set on a game object for a switch group (AK_INVALID_UNIQUE_ID if none was set).</summary>
    public static AKRESULT GetSwitch(uint in_switchGroup, GameObject in_gameObjectID, out uint out_rSwitchState)
    {
        Dictionary<uint, uint> switches;
        if (in_gameObjectID != null && s_Switches.TryGetValue(in_gameObjectID, out switches) && switches.TryGetValue(in_switchGroup, out out_rSwitchState))
        {
            return AKRESULT.AK_Success;
        }
        out_rSwitchState = AK_INVALID_UNIQUE_ID;
        return AKRESULT.AK_Success;
    }
}
