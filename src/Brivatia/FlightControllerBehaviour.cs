/*
 * Holds the flight tuning values for one Timeline clip. The mixer weights them by the clip's blend
 * weight and copies them onto the bound object's fly movement component. Both angle ranges are
 * limited to 0–90 in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace brivatia {
    [Serializable]
    public class FlightControllerBehaviour : PlayableBehaviour
    {
        public float m_RotSpeed;
        public float m_VertMaxVelocity = 0.3f;
        public float m_VertAcc = 0.3f;
        public float m_VertDecc = 0.3f;
        public float m_HorMaxVelocity = 0.3f;
        public float m_HorAcc = 0.3f;
        public float m_HorDecc = 0.3f;
        [Range(0f, 90)]
        public float m_VerticalAngleRange = 60;
        [Range(0f, 90)]
        public float m_HorizantalAngleRange = 60;
    }
}
