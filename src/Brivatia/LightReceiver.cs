/*
 * Keeps a 0–1 solidity that charge light on its reception colliders changes each frame, acting
 * only on the strongest colour and only above minimumLightIntensity: blue lowers it over
 * liquificationDuration and red raises it over solidificationDuration, each if allowed. Every
 * change is clamped and sent to each SceneCommunicatorReceiver. At or below the minimum, the auto
 * movers drift solidity toward their targets once stableTime, which blue, red and purple light
 * reset, passes their delay. Colliders register with ChargeLightManager while enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LightReceiver : MonoBehaviour, IHave01Control
    {
        [Space]
        [SerializeField] Collider[] lightReceptionColliders = null;
        [Range(0f, 1f)] public float solidity = 1f;
        public bool allowBlueLight = true;
        public bool allowRedLight = true;
        [Space] public float solidificationDuration = 1f;
        public float liquificationDuration = 1f;
        public bool lightIntensityAffectsSpeed = false;

        [Space] public float minimumLightIntensity = 0.1f;
        [System.Serializable]
        public struct AutoMover
        {
            [MinMax(0f, 1f)] public Vector2 activeRange;
            [Range(0f, 1f)] public float targetValue;
            [Space]
            public float delayBeforeMovement;
            public float movementDuration;

            /// <summary>
            /// Steps toward targetValue at 1/movementDuration per second, but only while the value
            /// is inside activeRange and the timer has reached delayBeforeMovement; e.g. a 2 s
            /// duration at 60 fps moves about 0.0083 per frame.
            /// </summary>
            public float GetValue(float currentValue, float timer)
            {
                if (currentValue != targetValue)
                {
                    if (currentValue >= activeRange.x && currentValue <= activeRange.y)
                    {
                        if (timer >= delayBeforeMovement)
                        {
                            // A zero movementDuration gives an infinite step, so MoveTowards jumps
                            // straight to the target.
                            float timerFac = 1f / movementDuration;
                            currentValue = Mathf.MoveTowards(currentValue, targetValue, timerFac * Time.deltaTime);
                        }
                    }
                }
                return currentValue;
            }
        }
        [Space] public List<AutoMover> autoMovers = new List<AutoMover>();

        // Used for sending / receving sediment to / from another object.
        [Space] public List<SceneCommunicatorReceiver> receivers = new List<SceneCommunicatorReceiver>();

        [Header("Want an effect to play when cleaning ?")]
        public GameObject enableOnCleaning = null;

        void Update()
        {
            bool cleaned = false;

            chargeLightValue = ChargeLightManager.GetLightValue(lightReceptionColliders).Stripped;

            var elapsed = Time.deltaTime;
            // Seconds since light last acted on this object; the light branches zero it and the
            // auto movers use it as their delay.
            stableTime += elapsed;

            if (chargeLightValue.Max > minimumLightIntensity)
            {
                switch (chargeLightValue.HighestValue)
                {
                    case EntityComponentChargePower.Power.Blue:
                        {
                            if (allowBlueLight)
                            {
                                // Fraction removed this frame; e.g. a 2 s duration at 0.02 s per
                                // frame removes 0.01, so full solidity clears in 2 s.
                                float reduceFac = elapsed / liquificationDuration;

                                // A zero duration would divide by zero, so the step becomes 1 and
                                // solidity empties in one frame.
                                if (liquificationDuration == 0f) { reduceFac = 1f; }
                                if (lightIntensityAffectsSpeed)
                                {
                                    reduceFac *= chargeLightValue.blue;
                                }
                                // Only a positive solidity counts as cleaning, which drives
                                // enableOnCleaning below; overshoot past zero is clamped in
                                // UpdateState.
                                if (solidity > 0f)
                                {
                                    cleaned = true;
                                    solidity -= reduceFac;
                                }
                                UpdateState();
                                stableTime = 0f;
                            }
                        }
                        break;

                    case EntityComponentChargePower.Power.Red:
                        {
                            if (allowRedLight)
                            {
                                float increasefac = elapsed / solidificationDuration;
                                if (solidificationDuration == 0f) { increasefac = 1f; }
                                if (lightIntensityAffectsSpeed)
                                {
                                    increasefac *= chargeLightValue.red;
                                }
                                // Red has no such check; solidity rises every lit frame and
                                // UpdateState clamps it at 1.
                                solidity += increasefac;
                                UpdateState();
                                stableTime = 0f;
                            }
                        }
                        break;

                    case EntityComponentChargePower.Power.Purple: { stableTime = 0f; } break;
                }
            }
            else
            {
                // With weak or no light the movers may drift solidity, using the time since light
                // last acted as their delay.
                UpdateAutoMovers(solidity, this.stableTime);
            }
            Utils.EnsureActive(this.enableOnCleaning, cleaned);
        }

        void OnEnable()
        {
            int numColliders = lightReceptionColliders.Length;
            for (int i = 0; i < numColliders; i++)
            {
                ChargeLightManager.Register(lightReceptionColliders[i], true);
            }
        }

        void OnDisable()
        {
            Utils.EnsureActive(this.enableOnCleaning, false);
            int numColliders = lightReceptionColliders.Length;
            for (int i = 0; i < numColliders; i++)
            {
                ChargeLightManager.Register(lightReceptionColliders[i], false);
            }
        }

        public void SetSolidityManually(float newSolidity)
        {
            this.solidity = newSolidity;
            UpdateState();
        }
        
        public void DebugUpdateVisuals() { UpdateState(); }

        void UpdateState()
        {
            // Clamping here keeps solidity within 0–1 however far a step overshoots, before
            // receivers see it.
            this.solidity = Mathf.Clamp01(this.solidity);
            int numReceivers = receivers.Count;
            for (int i = 0; i < numReceivers; i++)
            {
                receivers[i].OnReceive(this.solidity);
            }
        }

        void UpdateAutoMovers(float currentValue, float stableTime)
        {
            int count = this.autoMovers.Count;
            for (int i = 0; i < count; i++)
            {
                // Movers are chained in list order, each receiving the value the previous one
                // returned, so several can act in the same frame.
                currentValue = this.autoMovers[i].GetValue(currentValue, stableTime);
            }
            if (currentValue != this.solidity)
            {
                this.solidity = currentValue;
                UpdateState();
            }
        }
        
        public float Get01Value() { return solidity; }
        public bool Contains(SceneCommunicatorReceiver receiver) { return receivers.Contains(receiver); }
        public string Get01FieldSerialName() { return "solidity"; }
        public string Get01FieldDisplayName() { return "Solidity"; }
        public Color Get01OutlineColour() { return new(0.6f, 0f, 0.8f); }

        public void RemoveAllSediment() { solidity = 0f; UpdateState(); }

        ChargeLightValue chargeLightValue;
        float stableTime;
    }
}
