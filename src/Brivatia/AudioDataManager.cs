using System;
using System.Collections.Generic;

namespace Brivatia
{
    /// <summary>
    /// Loads sound bank assets into the Wwise sound engine and unloads them, counting the assets that hold each
    /// bank: a bank is loaded with the first asset that holds it and unloaded with the last.
    /// </summary>
    public static class AudioDataManager
    {
        /// <summary>
        /// Names one load of a sound bank asset, to unload it by.
        /// </summary>
        public struct SoundBankHandle
        {
            public static readonly SoundBankHandle Invalid = new SoundBankHandle(0);

            private readonly int id;

            internal SoundBankHandle(int id)
            {
                this.id = id;
            }

            internal int handleId => id;

            public bool isValid => id != 0;
        }

        private sealed class LoadedAsset
        {
            public SoundBankAsset asset;
            public readonly List<AK.Wwise.Bank> loadedBanks = new List<AK.Wwise.Bank>();
        }

        private static readonly Dictionary<int, LoadedAsset> loadedAssets = new Dictionary<int, LoadedAsset>();
        private static readonly Dictionary<uint, int> bankUseCounts = new Dictionary<uint, int>();
        private static int nextHandleId = 1;

        /// <summary>
        /// Raised when a sound bank asset's banks have been loaded.
        /// </summary>
        public static event Action<SoundBankAsset> soundBankAssetLoaded;

        /// <summary>
        /// Raised when a sound bank asset has been unloaded; another loaded asset may still hold some of its banks.
        /// </summary>
        public static event Action<SoundBankAsset> soundBankAssetUnloaded;

        /// <summary>
        /// Loads the asset's banks that are not loaded yet and raises soundBankAssetLoaded once the sound engine
        /// has answered (the engine loads each bank before LoadBank returns, so that is before this returns).
        /// Invalid for a null asset.
        /// </summary>
        public static SoundBankHandle LoadBankAsync(SoundBankAsset soundBankAsset)
        {
            if (!soundBankAsset)
            {
                return SoundBankHandle.Invalid;
            }

            LoadedAsset loaded = new LoadedAsset();
            loaded.asset = soundBankAsset;

            if (soundBankAsset.soundBanks != null)
            {
                foreach (AK.Wwise.Bank bank in soundBankAsset.soundBanks)
                {
                    if (bank == null || !bank.IsValid())
                    {
                        continue;
                    }

                    int useCount;
                    if (bankUseCounts.TryGetValue(bank.Id, out useCount))
                    {
                        bankUseCounts[bank.Id] = useCount + 1;
                        loaded.loadedBanks.Add(bank);
                    }
                    else
                    {
                        uint bankId;
                        if (AkSoundEngine.LoadBank(bank.Name, out bankId) == AKRESULT.AK_Success)
                        {
                            bankUseCounts.Add(bank.Id, 1);
                            loaded.loadedBanks.Add(bank);
                        }
                    }
                }
            }

            SoundBankHandle handle = new SoundBankHandle(nextHandleId++);
            loadedAssets.Add(handle.handleId, loaded);
            soundBankAssetLoaded?.Invoke(soundBankAsset);
            return handle;
        }

        /// <summary>
        /// Unloads what the handle's load loaded, unloading from the sound engine each bank no other loaded asset
        /// holds, then raises soundBankAssetUnloaded. An invalid or already unloaded handle does nothing.
        /// </summary>
        public static void UnloadBank(SoundBankHandle soundBankHandle)
        {
            LoadedAsset loaded;
            if (!loadedAssets.TryGetValue(soundBankHandle.handleId, out loaded))
            {
                return;
            }

            loadedAssets.Remove(soundBankHandle.handleId);
            foreach (AK.Wwise.Bank bank in loaded.loadedBanks)
            {
                int useCount = bankUseCounts[bank.Id] - 1;
                if (useCount > 0)
                {
                    bankUseCounts[bank.Id] = useCount;
                }
                else
                {
                    bankUseCounts.Remove(bank.Id);
                    AkSoundEngine.UnloadBank(bank.Name, IntPtr.Zero);
                }
            }

            soundBankAssetUnloaded?.Invoke(loaded.asset);
        }

        /// <summary>
        /// Whether a loaded sound bank asset holds the bank.
        /// </summary>
        public static bool IsBankLoaded(AK.Wwise.Bank bank)
        {
            return bank != null && bank.IsValid() && bankUseCounts.ContainsKey(bank.Id);
        }
    }
}
