/*
 * Component that loads one Wwise bank for its lifetime. Awake wraps the bank in a runtime-created
 * SoundBankAsset and starts an asynchronous load through AudioDataManager, and OnDestroy or
 * OnApplicationQuit unloads it. The handle is valid while a load is held, so repeated LoadBank or
 * UnloadBank calls do nothing.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
    public class SoundBankLoader : MonoBehaviour
    {
        AudioDataManager.SoundBankHandle soundBankHandle = AudioDataManager.SoundBankHandle.Invalid;
        public AK.Wwise.Bank SoundBank = new AK.Wwise.Bank();

        public void LoadBank()
        {
            if ( !soundBankHandle.isValid )
            {
                var bankAsset = ScriptableObject.CreateInstance<SoundBankAsset>();
                bankAsset.soundBanks = new AK.Wwise.Bank[] { SoundBank };
                bankAsset.name = SoundBank.Name + " (Runtime created)";
                soundBankHandle = AudioDataManager.LoadBankAsync( bankAsset );
            }
        }

        public void UnloadBank()
        {
            if ( soundBankHandle.isValid )
            {
                AudioDataManager.UnloadBank( soundBankHandle );
                // Resetting the handle lets both quit and destroy call this without a second
                // unload.
                soundBankHandle = AudioDataManager.SoundBankHandle.Invalid;
            }
        }

        void Awake()
        {
            LoadBank();
        }

        void OnDestroy()
        {
            UnloadBank();
        }

        void OnApplicationQuit()
        {
            UnloadBank();
        }
    }
}
