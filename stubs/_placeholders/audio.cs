// Temporary placeholders of types owned by other parts; removed at merge.
using System;
using System.Collections.Generic;
using UnityEngine;

// thirdparty (Wwise): members of the sound engine that the project's audio layer (src/Brivatia: AudioObjectManager,
// AudioDataManager) calls. Values are accepted; the real stand-in keeps them.
public static partial class AkSoundEngine
{
    public static AKRESULT SetObjectPosition(GameObject gameObject, Vector3 position, Vector3 forward, Vector3 up)
    {
        return gameObject != null ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    public static AKRESULT SetMultiplePositions(GameObject in_GameObjectID, AkPositionArray in_pPositions, ushort in_NumPositions, AkMultiPositionType in_eMultiPositionType)
    {
        return in_GameObjectID != null && in_pPositions != null ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    public static AKRESULT LoadBank(string in_pszString, out uint out_bankID)
    {
        out_bankID = GetIDFromString(in_pszString);
        return out_bankID != AK_INVALID_UNIQUE_ID ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }

    public static AKRESULT UnloadBank(string in_pszString, IntPtr in_pInMemoryBankPtr)
    {
        return AKRESULT.AK_Success;
    }
}

public enum AkMultiPositionType
{
    MultiPositionType_SingleSource = 0,
    MultiPositionType_MultiSources = 1,
    MultiPositionType_MultiDirections = 2,
}

public class AkPositionArray
{
    private readonly List<Vector3> positions = new List<Vector3>();

    public AkPositionArray(uint in_Count)
    {
    }

    public void Reset()
    {
        positions.Clear();
    }

    public void Add(Vector3 in_Pos, Vector3 in_Forward, Vector3 in_Top)
    {
        positions.Add(in_Pos);
    }
}

// helpers: the inspector attribute that picks a listener asset.
namespace Brivatia
{
    public class AudioListenerSelectionAttribute : PropertyAttribute
    {
        public bool leaveDefaultAsNull { get; set; } = true;
    }
}
