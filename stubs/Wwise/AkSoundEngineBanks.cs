// Stands in for the Wwise sound engine (AkSoundEngine): sound banks. A bank loads at once (it holds no media here);
// the loaded banks are kept by id.
using System;
using System.Collections.Generic;

public static partial class AkSoundEngine
{
    private static readonly HashSet<uint> s_LoadedBanks = new HashSet<uint>();

    public static AKRESULT LoadBank(string in_pszString, out uint out_bankID)
    {
        out_bankID = GetIDFromString(in_pszString);
        if (out_bankID == AK_INVALID_UNIQUE_ID)
        {
            return AKRESULT.AK_Fail;
        }
        s_LoadedBanks.Add(out_bankID);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnloadBank(string in_pszString, IntPtr in_pInMemoryBankPtr)
    {
        return s_LoadedBanks.Remove(GetIDFromString(in_pszString)) ? AKRESULT.AK_Success : AKRESULT.AK_Fail;
    }
}
