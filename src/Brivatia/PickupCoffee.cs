/*
 * Coffee pickup. After the normal pickup, it sets the coffee ability's drink progress from how
 * full the cup is and starts drinking.
 */
namespace brivatia
{
    using UnityEngine;

    public class PickupCoffee : PickupItem
    {
        [SerializeField]
        [Range(0, 1)]
        private float cupFilled;

        [SerializeField]
        private GameObject smoke;

        [SerializeField]
        private NamedReference coffeeRef;

        public override void Pickup(GameItemInventory inventory, Transform johnTransform)
        {
            float xAxis = 0;
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out xAxis, InputControllerSomerville.eTrigger.OnHeld);
            if (johnTransform.position.x > this.transform.position.x)
            {
                xAxis *= -1;
            }

            // The base pickup adds the item and may request this entity's destruction before the
            // ability is updated.
            base.Pickup(inventory, johnTransform);

            var coffeeAbility = coffeeRef.GetComponentOnInstance<CharacterItemCoffee>(false);
            if (coffeeAbility)
            {
                // drankValue becomes the unfilled share of timeToDrink: with timeToDrink 4 and
                // cupFilled 0.25 it is 3.
                coffeeAbility.drankValue = coffeeAbility.timeToDrink - (this.cupFilled * coffeeAbility.timeToDrink);
                // One frame of drinking is applied right away.
                coffeeAbility.Drink(Time.deltaTime);            
            }
        }

        /// <summary>
        /// Runs in the editor when values change, showing smoke only for a cup that is not empty.
        /// </summary>
        private void OnValidate()
        {
            if (this.cupFilled == 0)
            {
                this.smoke.SetActive(false);
            }
            else
            {
                this.smoke.SetActive(true);
            }
        }
    }
}
