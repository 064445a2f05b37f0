/*
 * Polls one conduit every frame and mirrors its state onto scene objects. One object is shown
 * while the conduit is powered and another is hidden then. Two more objects each need both power
 * and their own charge colour, and SetActive is called only when the state differs.
 */
using UnityEngine;

namespace brivatia
{
    public class ElectricalConduitEnabler : MonoBehaviour
    {
        [Header("Leave blank to search this object")]
        public ElectricalConduit conduitToTest;

        [Header("Items to enable when power is supplied")]
        public GameObject itemToEnable;
        public GameObject itemToDisable;

        [Header("Items to enable when power and charge is supplied")]
        public GameObject itemsToEnableOnBlueCharge;
        public GameObject itemsToEnableOnRedCharge;

        // Update is called once per frame
        void Update()
        {
            // Searches this object and its children, and keeps searching every frame until a
            // conduit is found.
            if (conduitToTest == null)
            {
                conduitToTest = GetComponentInChildren<ElectricalConduit>();
            }

            if (conduitToTest == null)
                return;

            bool isConnectedToLivePowerSource = conduitToTest.isConnectedToLivePowerSource;
            if (itemToEnable && itemToEnable.activeSelf != isConnectedToLivePowerSource)
            {
                itemToEnable.SetActive(isConnectedToLivePowerSource);
            }

            // Kept in the opposite state to the power: active while unpowered and inactive while
            // powered.
            if (itemToDisable && (itemToDisable.activeSelf == isConnectedToLivePowerSource))
            {
                itemToDisable.SetActive(isConnectedToLivePowerSource == false);
            }

            if (itemsToEnableOnBlueCharge)
            {
                // Charge alone is not enough. For example, blue charge without live power keeps
                // the blue object off.
                var finalState = isConnectedToLivePowerSource && conduitToTest.isConnectedToChargeBlue;
                if (itemsToEnableOnBlueCharge.activeSelf != finalState)
                {
                    itemsToEnableOnBlueCharge.SetActive(finalState);
                }
            }

            if (itemsToEnableOnRedCharge)
            {
                var finalState = isConnectedToLivePowerSource && conduitToTest.isConnectedToChargeRed;
                if (itemsToEnableOnRedCharge.activeSelf != finalState)
                {
                    itemsToEnableOnRedCharge.SetActive(finalState);
                }
            }

        }
    }
}
