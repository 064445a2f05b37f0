// Stands in for the Wwise Unity integration's event callbacks (AkCallbackType, AkCallbackInfo, AkEventCallbackInfo,
// AkDurationCallbackInfo, AkCallbackManager.EventCallback). The AkSoundEngine stand-in delivers them on its next tick
// after the cause (never from inside Post), as the integration does.

public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001,
    AK_Duration = 0x0008,
}

public class AkCallbackInfo
{
}

public class AkEventCallbackInfo : AkCallbackInfo
{
    public uint playingID;
    public uint eventID;
}

public class AkDurationCallbackInfo : AkEventCallbackInfo
{
    /// <summary>The duration of the sound, in milliseconds.</summary>
    public float fDuration;
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, AkCallbackInfo in_info);
}
