// Stands in for the Wwise sound engine's result and option enums (AKRESULT, AkActionOnEventType,
// AkCurveInterpolation, AkPanningRule, AkRTPCValue_type), with the engine's values.

public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2,
    AK_IDNotFound = 15,
}

public enum AkActionOnEventType
{
    AkActionOnEventType_Stop = 0,
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Linear = 4,
}

public enum AkPanningRule
{
    AkPanningRule_Speakers = 0,
    AkPanningRule_Headphones = 1,
}

/// <summary>Where GetRTPCValue looks for (in) and found (out) a value; passed as an int.</summary>
public enum AkRTPCValue_type
{
    RTPCValue_Default = 0,
    RTPCValue_Global = 1,
    RTPCValue_GameObject = 2,
    RTPCValue_PlayingID = 3,
    RTPCValue_Unavailable = 4,
}
