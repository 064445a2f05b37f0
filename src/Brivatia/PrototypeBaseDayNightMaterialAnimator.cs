/*
 * Switches a renderer between a lit material and the cycle's off material, following the day-night
 * cycle's clock. Start reads the cycle singleton, so the cycle must have woken first; without it
 * the component stays inert. Each light takes its on and off hours from the cycle plus its own
 * delay and a random jitter. The jitter is re-rolled at every switch, so lights in a scene don't
 * all change on the same frame. Lights that don't turn off at night are switched on once and then
 * left alone.
 */
using UnityEngine;


namespace brivatia
{
    // Code that's affixed to Window and Light Materials
    public class PrototypeBaseDayNightMaterialAnimator : MonoBehaviour
    {
        // Editor UI:
        //  ---------------

        public MeshRenderer RendererToAnimate;
        
        public bool UseAnimatedMaterial = true;
        public bool ShouldTurnOffAtNight = true;

        public float OptionalDelayTurningOn = 0.0f;
        public float OptionalDelayTurningOff = 0.0f;
        /// <summary>
        /// Half-width of the uniform jitter in hours: 0.5 with a 22:00 off time gives an off time
        /// between 21.5 and 22.5.
        /// </summary>
        public float TimingRandomization = 0.5f;

        // Runtime vars:
        //  ---------------

        private bool IsTurnedOn;
        private float NextTurnOnTime;
        private float NextTurnOffTime;
        private Material DefaultMaterial;
        
        // References:
        //  ---------------

        private PrototypeBaseDayNightCycle CycleController;

        // Code:
        //  ---------------

        public void Start()
        {
            // Setup Initial State
            CycleController = PrototypeBaseDayNightCycle.Instance;
            // Reading material gives this renderer's own instance, kept here to restore when
            // UseAnimatedMaterial is off.
            DefaultMaterial = RendererToAnimate.material;

            if (CycleController != null)
            {
                if (ShouldTurnOffAtNight)
                {
                    RendererToAnimate.material = CycleController.MaterialForLightbulbsWhileOff;
                    // IsTurnedOn is still false at this point, so this call changes nothing; the
                    // off material was assigned on the line above.
                    SetLightTurnedOn(false);
                }
                else
                {
                    RendererToAnimate.material = CycleController.GetAnimatedMaterialForLights();
                    // This goes through SetLightTurnedOn, which replaces the animated material
                    // with the default one when UseAnimatedMaterial is false.
                    SetLightTurnedOn(true); 
                }
                
                NextTurnOffTime = CycleController.LightsTurnOffAtTime + OptionalDelayTurningOff + Random.Range(-TimingRandomization, TimingRandomization);
                NextTurnOnTime = CycleController.LightsTurnOnAtTime + OptionalDelayTurningOn + Random.Range(-TimingRandomization, TimingRandomization);
            }
        }
     
        public void Update()
        {
            if (!CycleController)
            {
                return;
            }

            if (ShouldTurnOffAtNight)
            {
                if (IsTurnedOn)
                {
                    if (CycleController.GetCurrentTime() > NextTurnOffTime)
                    {
                        SetLightTurnedOn(false);
                    }
                }
                else
                {
                    // Turns back on only after the on time and before the off time, so with the
                    // defaults between about 7 and 22; after the midnight wrap the time restarts
                    // at 0 and stays below the on time until morning.
                    if (CycleController.GetCurrentTime() < NextTurnOffTime && CycleController.GetCurrentTime() > NextTurnOnTime)
                    {
                        SetLightTurnedOn(true);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when the state really changes, and each change re-rolls the time of the
        /// opposite switch.
        /// </summary>
        public void SetLightTurnedOn(bool on)
        {
            if (on && !IsTurnedOn)
            {
                IsTurnedOn = true;
                if (UseAnimatedMaterial)
                { RendererToAnimate.material = CycleController.GetAnimatedMaterialForLights(); }
                else
                { RendererToAnimate.material = DefaultMaterial;}
                NextTurnOffTime = CycleController.LightsTurnOffAtTime + OptionalDelayTurningOff + Random.Range(-TimingRandomization, TimingRandomization);
                return;
            }
            
            if (!on && IsTurnedOn)
            {
                IsTurnedOn = false; 
                RendererToAnimate.material = CycleController.MaterialForLightbulbsWhileOff;
                NextTurnOnTime = CycleController.LightsTurnOnAtTime + OptionalDelayTurningOn + Random.Range(-TimingRandomization, TimingRandomization);
            }
        }

        // Editor UI:
        //  ---------------

        void OnValidate()
        {
            if (RendererToAnimate == null)
            {
                RendererToAnimate = GetComponent<MeshRenderer>();
            }
        }
    }
}
