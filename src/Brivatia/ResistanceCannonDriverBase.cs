/*
 * Turns cannon gameplay state into one smoothed value each frame. Update picks a raw reading from
 * the cannon controller by sourceMode, then may gate it on a reactor phase, on sediment in a
 * chamber or on the player's charge input. It may reshape the value through a curve, and finally
 * either damps it toward currentDriverValue or assigns it directly. Derived drivers call the base
 * Update and then read currentDriverValue. Nothing changes until a controller is assigned and
 * reports that gameplay has started.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Convenient for deriviing from so you don't have to have another multi-field dropdown editor (i.e. can use polymorphism to get the DriverSource from the DLL classes)
    /// </summary>
    public class ResistanceCannonDriverBase : MonoBehaviour
    {
        /// <summary>
        /// Explosion-based modes give a 0 to 1 ramp across a window of cycles; the reactor and
        /// charge modes read controller values directly; AmountOfLiquidInBlueChamber is passed
        /// through without clamping.
        /// </summary>
        public enum eDriverSource
        {
            PlayerChargeInput,
            ZeroToOneProgressWithinAReactor,
            OverallProgress,
            NumberOfPurpleExplosions,
            AmountOfLiquidInBlueChamber
        }

        /// <summary>
        /// Any takes the largest of the three reactor readings. In PlayerChargeInput mode it also
        /// skips the game-state check.
        /// </summary>
        public enum eReactor
        {
            Blue,
            Red,
            Purple,
            Any
        }

        /// <summary>
        /// This is how you can set the source of the values driving this
        /// </summary>
        public ResistanceBaseCannonGameplay cannonController;
        
        [Header("Source Value")]
        
        public eDriverSource sourceMode;
        
        /// <summary>
        /// The start and max cycle counts set the ramp window; they must differ, because their
        /// difference is the divisor.
        /// </summary>
        [ConditionalHide("sourceMode", (int)eDriverSource.OverallProgress, (int)eDriverSource.NumberOfPurpleExplosions)]
        public int driverStartsAfterExplosion = 0;
        [ConditionalHide("sourceMode", (int)eDriverSource.OverallProgress,
            (int)eDriverSource.NumberOfPurpleExplosions)]
        public int driverReachesMaxValueAtExplosion = 20;
        #region Reactor Information
        [ConditionalHide("sourceMode", (int)eDriverSource.PlayerChargeInput, (int)eDriverSource.ZeroToOneProgressWithinAReactor)]
        public eReactor OnlyDriveWhileThisReactorIsActive = eReactor.Any;
        [ConditionalHide("sourceMode", (int) eDriverSource.ZeroToOneProgressWithinAReactor, (int) eDriverSource.AmountOfLiquidInBlueChamber)]
        public bool onlyDriveWhilePlayerIsCharging = false;

        [ConditionalHide("onlyDriveWhilePlayerIsCharging")]
        public eReactor onlyDriveWhilePlayerChargesColour = eReactor.Any;
        [ConditionalHide("sourceMode", (int)eDriverSource.PlayerChargeInput, (int)eDriverSource.ZeroToOneProgressWithinAReactor)]
        public bool OnlyDriveWhileReactorContainsSediment = false;
        #endregion
        
        /// <summary>
        /// additional options for altering the value before output
        /// </summary>
        [Header("Value Adjustment")]
        public bool modifyOutputValueUsingCurve = false;  
        [ConditionalHide("modifyOutputValueUsingCurve")]
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1, 1));
        
        /// <summary>
        /// Know how your drive powers things up - damp the value softly before applying to the values
        /// </summary>
        public float damping = 0;
        public bool dampingSpeedsUpWithCannon = true;
        public bool dampingIsDifferentWhenDecreasing = false;
        [ConditionalHide("dampingIsDifferentWhenDecreasing")]
        public float dampingWhileDecreasing = 0;
        /// <summary>
        /// Output read by derived classes: the smoothed value when damping is active and the
        /// processed value otherwise. It starts at 0, so damped output rises from zero.
        /// </summary>
        protected float currentDriverValue;
        /// <summary>
        /// SmoothDamp velocity state shared by both damping rates; it has to persist between frames
        /// for the smoothing to stay continuous.
        /// </summary>
        private float currentDriverValueVelocity;


        /// <summary>
        /// Current value is updated and processed every update, and the current output value is set 
        /// </summary>
        public virtual void Update()
        {
            // Before gameplay starts, currentDriverValue is left unchanged, so derived drivers
            // keep sending the last value.
            if (cannonController == null || !cannonController.GetHasGameplayStarted())
            {
                return;
            }
            
            float value = 0;
            switch (sourceMode)
            {
                case eDriverSource.NumberOfPurpleExplosions:
                    // Example: start 0, max 20 and 5 cycles completed give 5 / 20 = 0.25; counts
                    // below the start clamp to 0 and counts past the max clamp to 1.
                    value = Mathf.Clamp01(((float)cannonController.GetNumberOfCyclesCompleted() - driverStartsAfterExplosion) / ((float)driverReachesMaxValueAtExplosion - driverStartsAfterExplosion));
                    break;

                case eDriverSource.OverallProgress:
                    // Adds the fraction through the current cycle, so the ramp moves between whole
                    // counts: with 5 cycles plus 0.5 progress, start 0 and max 20, the result is
                    // 5.5 / 20 = 0.275.
                    value = Mathf.Clamp01((cannonController.GetNumberOfCyclesCompleted() + cannonController.GetProgressThroughCurrentCycle() - driverStartsAfterExplosion) / ((float)driverReachesMaxValueAtExplosion - driverStartsAfterExplosion));
                    break;
                
                case eDriverSource.ZeroToOneProgressWithinAReactor:
                    switch (OnlyDriveWhileThisReactorIsActive)
                    {
                        case eReactor.Blue:
                            value = cannonController.GetBluePhaseProgress();
                            // Sediment gating: blue counts as empty only when its liquid amount is
                            // exactly 0, red uses its own sediment check, and purple has no gate.
                            if (OnlyDriveWhileReactorContainsSediment && cannonController.GetAmountOfLiquidInBlueChamber() == 0)
                            {
                                value = 0;
                            }
                            break;
                        case eReactor.Red:
                            value = cannonController.GetRedPhaseProgress();
                            if (OnlyDriveWhileReactorContainsSediment && !cannonController.IsSedimentInsideRedChamber())
                            {
                                value = 0;
                            }
                            break;
                        case eReactor.Purple:
                            value = cannonController.GetPurplePhaseProgress();
                            break;
                        case eReactor.Any:
                            value = Mathf.Max(cannonController.GetBluePhaseProgress(),
                                cannonController.GetRedPhaseProgress(),
                                cannonController.GetPurplePhaseProgress());
                            
                            break;
                    }
                    break;
                case eDriverSource.PlayerChargeInput:
                    // pass says whether the current game state lets charge input through; without
                    // it the value stays 0.
                    bool pass = false;

                    switch (OnlyDriveWhileThisReactorIsActive)
                    {
                        case eReactor.Blue:
                            pass = cannonController.GetGameplayState() == ResistanceBaseCannonGameplay.eGameplayState.AwaitingBlueCharge;
                            break;
                        case eReactor.Red:
                            pass = cannonController.GetGameplayState() ==
                                   ResistanceBaseCannonGameplay.eGameplayState.AwaitingRedBurst;
                            break;
                        case eReactor.Purple:
                            pass = cannonController.GetGameplayState () ==
                                   ResistanceBaseCannonGameplay.eGameplayState.AwaitingPurpleCharge;
                            break;
                        case eReactor.Any:
                            pass = true;
                            break;
                    }

                    if (pass)
                    {
                        switch (onlyDriveWhilePlayerChargesColour)
                        {
                            case eReactor.Blue:
                                value = cannonController.GetBlueInputValue();
                                if (OnlyDriveWhileReactorContainsSediment && cannonController.GetAmountOfLiquidInBlueChamber() == 0)
                                {
                                    value = 0;
                                }
                                break;
                            case eReactor.Red:
                                value = cannonController.GetRedInputValue();
                                if (OnlyDriveWhileReactorContainsSediment && !cannonController.IsSedimentInsideRedChamber())
                                {
                                    value = 0;
                                }
                                break;
                            case eReactor.Purple:
                                value = cannonController.GetPurpleInputValue();
                                break;
                            case eReactor.Any:
                                value = Mathf.Max(cannonController.GetBlueInputValue(),
                                    cannonController.GetRedInputValue(), cannonController.GetPurpleInputValue());

                                if (OnlyDriveWhileReactorContainsSediment)
                                {
                                    // For Any, the sediment gate zeroes the value only when both
                                    // the blue and red chambers are empty and the state is not
                                    // awaiting purple charge, so purple charging is never blocked
                                    // by sediment.
                                    if (cannonController.GetGameplayState() != ResistanceBaseCannonGameplay.eGameplayState.AwaitingPurpleCharge && 
                                        cannonController.GetAmountOfLiquidInBlueChamber() == 0 &&
                                        !cannonController.IsSedimentInsideRedChamber())
                                    {
                                        value = 0;
                                    }
                                }
                                break;
                        }
                    }
                    
                    break;
                case eDriverSource.AmountOfLiquidInBlueChamber:
                    // Not clamped or normalised, so the output here is on whatever scale the
                    // controller reports, before any curve.
                    value = cannonController.GetAmountOfLiquidInBlueChamber();
                    break;
            }

            //when charging If you had this value you would multiply the final value by sediment charge value
            if (onlyDriveWhilePlayerIsCharging && sourceMode != eDriverSource.PlayerChargeInput)
            {
                // For sources other than charge input, this scales the value by the input, so the
                // output falls to zero when the player stops charging; for example, progress 0.8
                // times input 0.5 gives 0.4.
                switch (onlyDriveWhilePlayerChargesColour)
                {
                    //when charging If you had this value you would multiply the final value by sediment charge value
                    case eReactor.Blue:
                        value *= cannonController.GetBlueInputValue();
                        break;
                    case eReactor.Red:
                        value *= cannonController.GetRedInputValue();
                        break;
                    case eReactor.Purple:
                        value *= cannonController.GetPurpleInputValue();
                        break;
                    case eReactor.Any:
                        value *= Mathf.Max(cannonController.GetBlueInputValue(), cannonController.GetRedInputValue(), cannonController.GetPurpleInputValue());
                        break;
                }
            }

            if (modifyOutputValueUsingCurve)
            {
                // The curve acts on the gated value before damping, so smoothing follows the
                // curved output; the default curve maps 0 to 0 and 1 to 1 in a straight line.
                value = curve.Evaluate(value);
            }

            if (damping > 0 || (dampingIsDifferentWhenDecreasing && dampingWhileDecreasing > 0))
            {
                float dampingToUse;
                // The new value is compared with the previous output: a drop from 0.8 to 0.3 uses
                // dampingWhileDecreasing, while a rise uses damping.
                if (dampingIsDifferentWhenDecreasing && value < currentDriverValue)
                {
                    dampingToUse = dampingWhileDecreasing;
                }
                else
                {
                    dampingToUse = damping;
                }
                
                if (dampingSpeedsUpWithCannon)
                {
                    // Smoothing uses the speed manager's scaled delta time, so a gameplay speed of
                    // 2 makes it settle in half the real time; without a manager it uses plain
                    // frame time.
                    currentDriverValue = Mathf.SmoothDamp(currentDriverValue, value, ref currentDriverValueVelocity, dampingToUse, Mathf.Infinity, ResistanceCannonSpeedManager.ScaledDeltaTime());
                }
                else
                {
                    // This overload uses the normal frame time, so gameplay speed changes don't
                    // affect how fast the value settles.
                    currentDriverValue = Mathf.SmoothDamp(currentDriverValue, value, ref currentDriverValueVelocity, dampingToUse);
                }
                
            }
            else
            {
                // Without damping the output follows the processed value exactly; the stored
                // velocity is not reset, so it carries over if damping is turned on later.
                currentDriverValue = value;
            }
        }

        public virtual void Reset()
        {
            // Runs when the component is added or reset in the editor, filling in whichever
            // controller FindObjectOfType returns from the scene.
            cannonController = FindObjectOfType<ResistanceBaseCannonGameplay>();
        }

        public virtual void OnValidate()
        {
            // Charge input as the source forces the charging flag on, which makes
            // onlyDriveWhilePlayerChargesColour choose which input is read; the later multiply
            // step still skips this mode.
            if (sourceMode == eDriverSource.PlayerChargeInput)
            {
                onlyDriveWhilePlayerIsCharging = true;
            }
        }
    }
}
