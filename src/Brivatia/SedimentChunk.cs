/*
 * Tracks a 0–1 saturation level and a solid flag driven by charge light on its reception
 * colliders, sending the clamped level to each SceneCommunicatorReceiver. Blue light above
 * minimumLightIntensity turns a solid chunk liquid in one frame, or else drains saturation over
 * desaturationDuration. Red light above its own threshold solidifies a liquid chunk whose
 * saturation is positive and at least the minimum. Any light above zero holds off the auto movers,
 * which otherwise drift saturation once stableTime passes their delay.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public partial class SedimentChunk : SedimentNodeSimulation, IHave01Control
    {
        [Space]
        [SerializeField] Collider[] lightReceptionColliders = null;
        [Range(0f, 1f)] public float saturationLevel = 1f;
        public bool allowBlueLight = true;
        [Header("If we allow red light this can become solidified")]
        public bool allowRedLight = true;
        public float __lightIntensityRequiredForSolidify = 0.2f;

        /// <summary>
        /// While solid, blue light only clears this flag that frame, and red light never changes
        /// saturation.
        /// </summary>
        public bool isSolid;
        public float minimumSaturationLevelForSolidify;
        [Space] public float saturationDuration = 1f;
        public float desaturationDuration = 1f;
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
            /// Steps toward targetValue at 1/movementDuration per second, only inside activeRange
            /// and after delayBeforeMovement; a zero duration gives an infinite step, so the value
            /// jumps to the target.
            /// </summary>
            public float GetValue(float currentValue, float timer)
            {
                if (currentValue != targetValue)
                {
                    if (currentValue >= activeRange.x && currentValue <= activeRange.y)
                    {
                        if (timer >= delayBeforeMovement)
                        {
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

        [Header("Want an effect etc to play when cleaning or when solid ?")]
        public GameObject enableOnCleaning = null;
        public GameObject enableOnSolid = null;

        void Update()
        {
            bool cleaned = false;

            chargeLightValue = ChargeLightManager.GetLightValue(lightReceptionColliders).Stripped;

            var elapsed = Time.deltaTime;
            stableTime += elapsed;

            // Any light above zero enters the switch; each colour then applies its own threshold,
            // and light below them changes nothing yet still blocks the auto movers.
            if (chargeLightValue.Max > 0f)
            {
                switch(chargeLightValue.HighestValue)
                {
                    case EntityComponentChargePower.Power.Blue:
                        { 
                            // Max equals the blue value here; e.g. with a minimum of 0.1, blue at
                            // 0.05 neither cleans nor resets stableTime.
                            if (allowBlueLight && chargeLightValue.Max > minimumLightIntensity)
                            {
                                if (this.isSolid)
                                {
                                    // A solid chunk spends its first blue frame turning liquid;
                                    // draining starts on the next frame.
                                    OnDesolidify(elapsed);
                                }
                                else
                                {
                                    // e.g. a 1 s duration at 0.02 s per frame removes 0.02, or
                                    // 0.01 with intensity scaling on and blue at 0.5.
                                    float reduceFac = elapsed / desaturationDuration;
                                    // prevent divide by zero
                                    if (desaturationDuration == 0f) { reduceFac = 1f; }
                                    if (lightIntensityAffectsSpeed)
                                    {
                                        reduceFac *= chargeLightValue.blue;
                                    }
                                    // Cleaning is flagged only while saturation is still positive;
                                    // UpdateState clamps any overshoot to zero.
                                    if (saturationLevel > 0f)
                                    {
                                        cleaned = true;
                                        saturationLevel -= reduceFac;
                                    }
                                }
                                UpdateState();
                                stableTime = 0f;
                            }
                        }
                        break;

                    case EntityComponentChargePower.Power.Red:
                        {
                            if (allowRedLight && chargeLightValue.Max > __lightIntensityRequiredForSolidify)
                            {
                                // Needs a liquid chunk with saturation above zero and at least
                                // minimumSaturationLevelForSolidify; otherwise red light does
                                // nothing, not even resetting stableTime.
                                if (this.isSolid == false && this.saturationLevel > 0f && this.saturationLevel >= minimumSaturationLevelForSolidify)
                                {
                                    OnSolidify();
                                    UpdateState();
                                    stableTime = 0f;
                                }
                            }
                        }
                        break;

                    // Purple only resets stableTime, delaying the auto movers.
                    case EntityComponentChargePower.Power.Purple: { stableTime = 0f; }  break;
                }
            }
            else
            {
                // Reached only with no light at all; the movers use the time since light last
                // acted as their delay.
                UpdateAutoMovers(this.saturationLevel, this.stableTime);
            }
            // The cleaning effect shows only on frames in which blue light actually drained
            // saturation.
            Utils.EnsureActive(this.enableOnCleaning, cleaned);
            Utils.EnsureActive(this.enableOnSolid, this.isSolid);
        }

        void OnEnable()
        {
            int numColliders = lightReceptionColliders.Length;
            // Registration lets ChargeLightManager report light on these colliders; OnDisable
            // unregisters them and hides both effects.
            for(int i = 0; i < numColliders; i ++)
            {
                ChargeLightManager.Register(lightReceptionColliders[i], true);
            }
        }

        void OnDisable()
        {
            Utils.EnsureActive(this.enableOnCleaning, false);
            Utils.EnsureActive(this.enableOnSolid, false);
            int numColliders = lightReceptionColliders.Length;
            for (int i = 0; i < numColliders; i++)
            {
                ChargeLightManager.Register(lightReceptionColliders[i], false);
            }
        }

        public void DebugUpdateVisuals()
        {
            UpdateState();
        }

        void UpdateState()
        {
            // Clamping before sending keeps receivers within 0–1 however far a step overshoots.
            this.saturationLevel = Mathf.Clamp01(this.saturationLevel);
            int numReceivers = receivers.Count;
            for (int i = 0; i < numReceivers; i++)
            {
                receivers[i].OnReceive(this.saturationLevel);
            }
        }

        public void RemoveAllSediment() { isSolid = false; saturationLevel = 0f; UpdateState(); }

        void OnDesolidify(float elapsed)
        {
            isSolid = false;
        }

        void OnSolidify()
        {
            isSolid = true;
        }

        void UpdateAutoMovers(float currentValue, float stableTime)
        {
            int count = this.autoMovers.Count;
            for(int i = 0; i < count; i ++)
            {
                // Movers are applied in list order, each taking the value the previous one
                // returned.
                currentValue = this.autoMovers[i].GetValue(currentValue, stableTime);
            }
            if(currentValue != this.saturationLevel)
            {
                this.saturationLevel = currentValue;
                UpdateState();
            }
        }
        public float Get01Value()
        {
            return saturationLevel;
        }
        public bool Contains(SceneCommunicatorReceiver receiver)
        {
            return receivers.Contains(receiver);
        }
        public string Get01FieldSerialName() { return "saturationLevel"; }
        public string Get01FieldDisplayName() { return "saturationLevel"; }
        public Color Get01OutlineColour() { return new(0.6f, 0f, 0.8f); }

        ChargeLightValue chargeLightValue;
        float stableTime;
    }
}
