/*
 * Turns a charge held on the owner's EntityComponentChargePower into a short light burst. While no
 * burst is lit, OnUpdate watches currentPower. A colour tints chargeLight and plays feedback, and
 * the change back to None lights it. The burst is dim or bright depending on how long the last
 * charge lasted, and UpdateLight switches it off after burstDuration. With canBeAimed set,
 * UpdateAim turns the light by aim input and moves the right hand to it through IK.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemPowerBurst : CharacterItemBase
    {
        [SerializeField]
        private float chargeTime = 1.5f;
        [SerializeField]
        private MinMax lightIntensity = new MinMax(1, 5);
        [SerializeField]
        private MinMax lightRange = new MinMax(7, 15);
        [Space]
        [SerializeField]
        private ChargeLight chargeLight;
        [SerializeField]
        private ParticleSystem chargeFeedback;
        [SerializeField]
        private bool canBeAimed;
        private EntityComponentInteractionController interactionController;
        private EntityComponentChargePower chargePower;
        /// <summary>
        /// The last power seen. Comparing it with chargePower.currentPower detects changes.
        /// </summary>
        private EntityComponentChargePower.Power currentCharge = EntityComponentChargePower.Power.None;
        private EntityComponentIKManagerBiped ikManager;
        private Transform pivot;
        private Vector3 aimDir;
        [SerializeField]
        private float burstDuration = .3f;
        /// <summary>
        /// Time since the last power change while a charge is held, then time since the burst was
        /// lit.
        /// </summary>
        private float timer = 0;

        // This is whether the light plus is active, not just whether
        // is being held, is waiting to charge or is charging
        private bool lightActive;

        public override void OnInitialise(EntityComponentItemController _owner)
        {
            base.OnInitialise(_owner);
            chargePower = _owner.GetOwner().GetEntityComponent<EntityComponentChargePower>();
            interactionController = _owner.GetOwner().GetEntityComponent<EntityComponentInteractionController>();
            // The pivot is the light's own transform, so aiming turns and moves the light itself.
            pivot = chargeLight.transform;
            ikManager = _owner.GetOwner().GetEntityComponent<EntityComponentIKManagerBiped>();
        }

        public override bool IsActionAllowed(PlayerStatus.ePlayerAction action, bool inUse)
        {
            if(canBeAimed)
            {
                // Blocks every action, not just restricted ones, while charging or lit.
                if(lightActive || currentCharge != EntityComponentChargePower.Power.None)
                {
                    return false;
                }
            }
            return base.IsActionAllowed(action, inUse);
        }

        public override void OnUpdate(float deltaTime)
        {
            // early out for unequipped items
            if (visualStatus == eVisualStatus.None)
            {
                return;
            }

            if(lightActive)
            {
                UpdateLight(deltaTime);
                if(canBeAimed)
                {
                    UpdateAim();
                }
            }
            else
            {
                // Check if there is a new charge
                if (chargePower.currentPower != currentCharge)
                {
                    // timer is reset only after this switch, so it still holds the length of the
                    // charge being released. With chargeTime 1.5, a 1.0 s charge lights at
                    // intensity 1 and range 7, and a 2.0 s charge at 5 and 15.
                    switch (chargePower.currentPower)
                    {
                        case EntityComponentChargePower.Power.None:
                        // If the power is set to none, we're about to light the light
                        chargeFeedback.Stop();
                        chargeLight.gameObject.SetActive(true);
                        chargeLight.chargeLight.intensity =
                        chargeLight.chargeLight.intensity = timer < chargeTime
                            ? lightIntensity.min : lightIntensity.max;
                        chargeLight.chargeLight.range =
                        chargeLight.chargeLight.range = timer < chargeTime
                            ? lightRange.min : lightRange.max;
                        lightActive = true;
                        break;

                        case EntityComponentChargePower.Power.Blue:
                        chargeLight.SetNewCharge(EntityComponentChargePower.Power.Blue);
                        chargeFeedback.Play();
                        break;

                        case EntityComponentChargePower.Power.Red:
                        chargeLight.SetNewCharge(EntityComponentChargePower.Power.Red);
                        chargeFeedback.Play();
                        break;

                        case EntityComponentChargePower.Power.Purple:
                        chargeLight.SetNewCharge(EntityComponentChargePower.Power.Purple);
                        chargeFeedback.Play();
                        break;
                        default:
                        break;
                    }
                    currentCharge = chargePower.currentPower;
                    // Any change resets the timer, so switching from one colour to another
                    // restarts the charge time.
                    timer = 0;
                }
                // Otherwise if there is charge
                if(currentCharge != EntityComponentChargePower.Power.None)
                {
                    // Update the timer
                    timer += deltaTime;
                    // Aiming also runs while a charge is held, not only while the light is lit.
                    if(canBeAimed)
                    {
                        UpdateAim();
                    }
                }
            }
        }

        /// <summary>
        /// The burst starts from timer 0, set when it was lit. With burstDuration 0.3 it ends on
        /// the first update at which timer reaches 0.3.
        /// </summary>
        private void UpdateLight(float deltaTime)
        {
            // If the effect is over
            if(timer >= burstDuration)
            {
                // Moves the pivot back to the attached bone with no local rotation, so the next
                // burst starts from the bone.
                if(canBeAimed)
                {
                    BipedSkeletonRuntimeInstance skeleton = owner.ikManager.bipedSkeletonInstance;
                    pivot.position =
                        skeleton.GetBone(attachedTo, true).transform.position;
                    pivot.localRotation = Quaternion.identity;
                }
                lightActive = false;        // no longer being over-ridden
                chargeLight.gameObject.SetActive(false);
                // Clears the charge colour, so the next charge starts from no tint.
                chargeLight.SetNewCharge(EntityComponentChargePower.Power.None);
                timer = 0;
            }
            timer += deltaTime;
        }

        private void UpdateAim()
        {
            // Without aim input the pivot keeps its last rotation.
            if(interactionController.GetUserInputCameraAlignedAim2D(ref aimDir))
            {
                pivot.rotation = Quaternion.LookRotation(aimDir);
            }
            Vector3 targetPos = owner.transform.position +
                Vector3.up * 1.5f  // upper cylinder
                + pivot.forward * .5f;  // further back position

            // Full-weight IK pulls the right hand to the same point the pivot moves to, so the
            // light sits at the hand.
            ikManager.bipedIKManager.SetPositionalIK(BipedIKLerp.eIKPart.RightHand, 1f, targetPos, gameObject);
            pivot.position = targetPos;
        }
    }
}
