/*
 * Holds configuration only: a mode, the chargeable feedback whose user supplies the charge power,
 * the feedback modes it should be active in, and an optional object that must also be active; it
 * defines no behaviour of its own.
 */
using Cinemachine;
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class EffectDefinitionChargeFeedbackChargable : InteractionFeedbackBase
    {
        public enum eMode { None, Approach, Engage, ChargeBlue, ChargeRedBurst, ChargePurple, RedChargingUp, RedFullyCharged };

        public eMode interactionMode;

        [Header("The charge power will be taken from the user of this interaction")]
        public InteractionFeedbackChargable interactionFeedbackChargable;

        [Header("Only active in certain states?")]
        public List<InteractionFeedbackChargable.eMode> active;

        [Header("Also requires a gameobject to be active too?")]
        public GameObject optionalGameObjectMustBeActive;
    }
}
