using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Shows or hides objects from a conduit's state, like ElectricalConduitEnabler, but driven by
    /// the conduit network as it changes rather than polled each frame: the conduit calls
    /// DoActivation when its mains power changes and DoChargeActivation when the blue/red charge
    /// reaching it changes. Charge objects also need live power.
    /// </summary>
    public class ElectricalConduitAdvancedEnabler : MonoBehaviour
    {
        [Header("Items to enable when power is supplied, and to disable")]
        public List<GameObject> itemsToEnable = new List<GameObject>();
        public List<GameObject> itemsToDisable = new List<GameObject>();

        [Header("Items to enable when power and charge is supplied")]
        public List<GameObject> itemsToEnableOnBlueCharge = new List<GameObject>();
        public List<GameObject> itemsToEnableOnRedCharge = new List<GameObject>();

        private bool isPowered;
        private bool isChargedBlue;
        private bool isChargedRed;

        public void DoActivation(bool powered)
        {
            isPowered = powered;
            Apply();
        }

        public void DoChargeActivation(bool chargedBlue, bool chargedRed)
        {
            isChargedBlue = chargedBlue;
            isChargedRed = chargedRed;
            Apply();
        }

        private void Apply()
        {
            SetActive(itemsToEnable, isPowered);
            // Shown without power and hidden with power.
            SetActive(itemsToDisable, !isPowered);
            SetActive(itemsToEnableOnBlueCharge, isPowered && isChargedBlue);
            SetActive(itemsToEnableOnRedCharge, isPowered && isChargedRed);
        }

        private static void SetActive(List<GameObject> items, bool active)
        {
            if (items == null)
            {
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] && items[i].activeSelf != active)
                {
                    items[i].SetActive(active);
                }
            }
        }
    }
}
