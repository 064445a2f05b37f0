/*
 * Tags a metaball shape as a swimming zone while the main player's charge power is blue and the
 * laser is not aiming, and clears the tags otherwise. The tagged flag makes the clear-and-add
 * happen once per change instead of every frame. Clearing removes every tag on the shape, not just
 * the one added.
 */
using UnityEngine;

namespace brivatia
{
    public class SedimentShapeTagManager : MonoBehaviour
    {
        [SerializeField] private InputControllerSomerville.eControlType requiredInput;
        [SerializeField] private ShapeMetaballs shape;
        [SerializeField] private ChargePowerLaser laser;

        private EntityComponentChargePower chargePower;
        private bool tagged;

        private void Update ()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            if (!chargePower)
                chargePower = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.GetEntityComponent<EntityComponentChargePower> ();

            if (chargePower.currentPower == EntityComponentChargePower.Power.Blue && !laser.IsAiming ())
            {
                if (!tagged)
                {
                    shape.tags.Clear ();
                    shape.tags.Add ("simple_swimming_zone");
                    tagged = true;
                }
            }
            else if (tagged)
            {
                shape.tags.Clear ();
                tagged = false;
            }
        }
    }
}
