/*
 * Drives a sediment light caster from a charge power, once the game and main player are ready. The
 * power comes from the interaction item when one is set, otherwise from the charge light. Blue
 * sets the caster to disperse and grows its radius with accumulated blue time. Red sets it to wash
 * and keeps its current radius. Any other power disables it.
 */
using UnityEngine;

namespace brivatia
{
    public class DriveSedimentLightCaster : MonoBehaviour
    {
        [Header("The 'sedming light caster' which we'll drive.")]
        public SedimentLightCaster sedimentLightCaster;
        [Header("It can be driven by an interaction OR a charge-light.")]
        public CharacterItemInteraction01 interactionItem;
        public ChargeLight chargeLight;
        [Header("Does the range increase while charging blue?")]
        public float chargeTimeRequiredToReachMax = 5f;
        public float initialRadius;
        public float finalRadius;
        public AnimationCurve radiusIncreaseOverTime = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        /// <summary>
        /// Seconds of blue charge summed over frames. It is kept through non-blue frames, and only
        /// Init sets it back to zero.
        /// </summary>
        float timeSpentChargingBlue;

        // Start is called before the first frame update
        void Start()
        {
            Init();
        }

        /// <summary>
        /// Shared by Start and ResetLightCaster. It disables the caster and restores the initial
        /// radius, so each run starts from the small, off state.
        /// </summary>
        void Init()
        {
            timeSpentChargingBlue = 0;
            // Unity's implicit bool check, so an unassigned or destroyed caster is skipped.
            if (sedimentLightCaster == true)
            {
                sedimentLightCaster.enabled = false;
                sedimentLightCaster.radius = initialRadius;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (sedimentLightCaster == false) return;

                EntityComponentChargePower.Power power = EntityComponentChargePower.Power.None;
                // The interaction item takes priority. If neither source is set, power stays None
                // and the caster is switched off below.
                if (interactionItem == true)
                    power = interactionItem.CurrentCharge;
                else if (chargeLight == true)
                    power = chargeLight.currentCharge;

                if (power == EntityComponentChargePower.Power.Blue)
                {
                    //drink / disperse, get bigger over time
                    sedimentLightCaster.action = Brivatia.EnvironmentalSedimentSystem.Action.Disperse;

                    timeSpentChargingBlue = timeSpentChargingBlue + Time.deltaTime;
                    
                    // Example: with 5 seconds to reach max and 2.5 seconds accumulated, t is 0.5.
                    // The default linear curve also gives 0.5, so the radius lands halfway between
                    // initial and final.
                    float t = Mathf.Clamp01(timeSpentChargingBlue / chargeTimeRequiredToReachMax);
                    float newRadius = Mathf.Lerp(initialRadius, finalRadius, radiusIncreaseOverTime.Evaluate(t));

                    sedimentLightCaster.enabled = true;
                    sedimentLightCaster.radius = newRadius;
                }
                else if (power == EntityComponentChargePower.Power.Red)
                {
                    //shoot / wash, stay constant size
                    sedimentLightCaster.action = Brivatia.EnvironmentalSedimentSystem.Action.Wash;
                    sedimentLightCaster.enabled = true;
                }
                else
                {
                    // Also covers None, so the caster is only on while a red or blue charge is
                    // held.
                    sedimentLightCaster.enabled = false;
                }
            }
        }

        public void ResetLightCaster()
        {
            Init();
        }
    }
}
