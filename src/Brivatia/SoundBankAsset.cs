using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A set of Wwise sound banks that AudioDataManager loads and unloads together.
    /// </summary>
    public class SoundBankAsset : ScriptableObject
    {
        public AK.Wwise.Bank[] soundBanks = new AK.Wwise.Bank[0];

        /// <summary>
        /// Whether one of the asset's banks is the given bank (the same Wwise bank, by id); never for an invalid
        /// bank.
        /// </summary>
        public bool ContainsBank(AK.Wwise.Bank bank)
        {
            if (bank == null || !bank.IsValid() || soundBanks == null)
            {
                return false;
            }

            foreach (AK.Wwise.Bank soundBank in soundBanks)
            {
                if (soundBank != null && soundBank.IsValid() && soundBank.Id == bank.Id)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
