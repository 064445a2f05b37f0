/*
 * After spawn, copies a charge style onto the first active ChargeLight under the item, along with
 * the one reference field that style uses. ConditionalHide ties each reference field to its style.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutChargeStyle : SpawnerLoadout
    {
        [SerializeField] ChargeLight.eChargeStyle chargeStyle;


        [ConditionalHide(nameof(chargeStyle), (int)ChargeLight.eChargeStyle.Interaction)]
        public CharacterItemInteractionBase characterItemInteraction;

        [ConditionalHide(nameof(chargeStyle), (int)ChargeLight.eChargeStyle.Zone)]
        public ZoneBase zone;

        [ConditionalHide(nameof(chargeStyle), (int)ChargeLight.eChargeStyle.InventoryItem)]
        public CharacterItemBase inventoryItem;

        [ConditionalHide(nameof(chargeStyle), (int)ChargeLight.eChargeStyle.PurplePowerReceiver)]
        public PurplePowerReceiver purplePowerReceiver;

        public override void OnSpawned(SpawnableItem owner)
        {
            var cl = owner.GetComponentInChildren<ChargeLight>();
            if (cl)
            {
                cl.chargeStyle = chargeStyle;
                // Only the matching reference is written and the light's other references are left
                // alone. A style with no case sets just the style.
                switch (chargeStyle)
                {
                    case ChargeLight.eChargeStyle.Interaction:
                        cl.characterItemInteraction = characterItemInteraction;
                        break;

                    case ChargeLight.eChargeStyle.Zone:
                        cl.zone = zone;
                        break;

                    case ChargeLight.eChargeStyle.InventoryItem:
                        cl.inventoryItem = inventoryItem;
                        break;

                    case ChargeLight.eChargeStyle.PurplePowerReceiver:
                        cl.purplePowerReceiver = purplePowerReceiver;
                        break;
                }
            }
        }
    }
}
