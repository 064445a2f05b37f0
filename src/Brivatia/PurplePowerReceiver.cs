/*
 * A state machine that lets one receiver at a time, held in the static currentCore, take over its
 * charge light. Purple light above 0.1 on its colliders, or the charge light itself set to purple,
 * starts charging and strips the previous core's remote control. Once that light is gone, the
 * receiver swaps in its own charge style and sends the previous core to EndCharge, restoring that
 * core's stored style. An EndCharge receiver returns to UnCharged once it is unlit.
 */
using UnityEngine;
using Cinemachine;

namespace brivatia
{
    public class PurplePowerReceiver : MonoBehaviour
    {
        private enum State
        {
            UnCharged       = 0,
            BeingCharged    = 1,
            Charged         = 2,
            EndCharge       = 3,
        };
        
        [SerializeField] ChargeLight    chargeLight = null;

        public CharacterItemInteractionBase optionalInteraction = null;
        [SerializeField] Collider[]     lightReceptionColliders = null;

        public bool Charged { get { return this.currentState == State.Charged; } }
        /// <summary>
        /// Starts as UnCharged, the enum's zero value; Charged has no exit in Update and is left
        /// only when a newer core's GetControl calls LoseCharge.
        /// </summary>
        State currentState;
        ChargeLight.eChargeStyle storeStyle;

        void Update()
        {
            switch (this.currentState)
            {
                #region default
                default: return;
                #endregion

                #region case UnCharged:
                case State.UnCharged:
                    // Currently lit by another or actual purple light ?
                    if (((ChargeLightManager.GetLightValue(this.lightReceptionColliders).purple > 0.1f)) ||
                        ((this.chargeLight.currentCharge == EntityComponentChargePower.Power.Purple)))
                    {
                        StartCharging();
                        return;
                    }
                    break;
                #endregion

                #region case BeingCharged:
                case State.BeingCharged:
                    // We are no longer lit by another, nor actual purple light ?
                    if (((ChargeLightManager.GetLightValue(this.lightReceptionColliders).purple < 0.1f)) &&
                        ((this.chargeLight.currentCharge != EntityComponentChargePower.Power.Purple)))
                    {
                        GetControl();
                        return;
                    }
                    break;
                #endregion

                #region case EndCharge:
                case State.EndCharge:
                {
                    // We are no longer lit by another, nor actual purple light ?
                    if (((ChargeLightManager.GetLightValue(this.lightReceptionColliders).purple < 0.1f)) &&
                        ((this.chargeLight.currentCharge != EntityComponentChargePower.Power.Purple)))
                    {
                        this.currentState = State.UnCharged;
                        return;
                    }
                    break;
                }
                #endregion

                #region case Charged:
                case State.Charged:
                    break;
                #endregion
            }
        }

        /// <summary>
        /// Shared by all receivers: the latest one to start charging, even before it reaches
        /// Charged.
        /// </summary>
        public static PurplePowerReceiver currentCore = null;
        PurplePowerReceiver prevCore = null;
        void StartCharging()
        {
            if (currentCore)
            {
                // The displaced core only loses remote interaction here; its state and charge
                // style change later, in GetControl, once this receiver finishes charging.
                prevCore = currentCore;
                prevCore.LoseControl();
            }
            currentCore = this;
            this.currentState = State.BeingCharged;
        }
        void GetControl()
        {
            if (prevCore)
            {
                prevCore.LoseCharge();
                prevCore = null;
            }
            // The current style is saved so LoseCharge can restore it when a later core takes
            // over.
            storeStyle = chargeLight.chargeStyle;
            chargeLight.chargeStyle = ChargeLight.eChargeStyle.PurplePowerReceiver;
            chargeLight.purplePowerReceiver = this;
            if (optionalInteraction)
            {
                optionalInteraction.letPlayerControlMeRemotely = true;
            }
            this.currentState = State.Charged;
        }
        void LoseControl()
        {
            if (optionalInteraction)
            {
                optionalInteraction.letPlayerControlMeRemotely = false;
            }
        }
        void LoseCharge()
        {
            this.currentState = State.EndCharge;
            chargeLight.chargeStyle = storeStyle;
        }
    }
}
