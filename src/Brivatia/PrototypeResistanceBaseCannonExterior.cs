/*
 * Runs a three-stage charging minigame: holding one charge input fills blue, holding the other
 * fills red, then holding both fills purple, with a fixed delay between stages, and each full
 * cycle counts one purple charge. Each frame Update reads input, advances the state machine, eases
 * a timeline toward a time set by the number of completed purple charges, and tints the glow
 * object with the current stage's charge. The input fields written by UpdateInputValues are read
 * by UpdateGameState, and gameplayState and currentChargeAmount feed the glow. When the director's
 * time nears its end, the timeline is no longer driven and a completion event fires once.
 */
using UnityEngine;

namespace brivatia
{
    public class PrototypeResistanceBaseCannonExterior : MonoBehaviour
    {
        /// <summary>
        /// Awaiting states build up currentChargeAmount from input; Delay states wait a fixed time;
        /// after DelayAfterPurpleCharge the cycle returns to AwaitingBlueCharge.
        /// </summary>
        public enum eState
        {
            AwaitingBlueCharge,
            DelayAfterBlueCharge,
            AwaitingRedCharge,
            DelayAfterRedCharge,
            AwaitingPurpleCharge,
            DelayAfterPurpleCharge
        }

        [Header ("GAMEPLAY TIMING")]
        public float blueStageChargeDuration = 0.5f;
        public float delayBeforeRedStage = 0.3f;
        public float redStageChargeDuration = 0.5f;
        public float delayBeforePurpleStage = 0.3f;
        public float purpleChargeDuration = 1f;
        public float delayBeforeReturnToBlueStage = 0.4f;
        /// <summary>
        /// Used as the SmoothDamp smooth time after dividing by currentGameplaySpeed, so larger
        /// values make the timeline lag further behind the target.
        /// </summary>
        public float timelineDamping = 5f;
        /// <summary>
        /// Divides the timeline span after the zoom-out, so it must be above zero.
        /// </summary>
        public int numberOfPurpleChargesRequiredToFinishTimeline = 8;
        /// <summary>
        /// Seconds of timeline reserved before the first charge; with zero charges completed the
        /// timeline still eases toward this time.
        /// </summary>
        public float timelineInitialZoomOutTime = 5f;
        [Header ("PROGRESS TIMELINE")]
        public BrivatiaSequenceController progressTimeline;
        /// <summary>
        /// When true the director's time is left alone, but the completion check below still reads
        /// it.
        /// </summary>
        public bool debugStopSettingTimelineTime = false;

        [Header ("MATERIALS")]
        public ResistanceBaseGlowingObject SedimentGlow;

        [Header ("COMPLETION")]
        public float completedWhenTimelineIsThisCloseToEnd = 2f;

        public EventData completionEvent;

        private eState gameplayState = eState.AwaitingBlueCharge;
        private float timeSpentOnCurrentStage = 0;
        private float currentChargeAmount = 0;
        private float currentGameplaySpeed = 1f;
        /// <summary>
        /// Only ever incremented here; nothing in this class resets it.
        /// </summary>
        private int numberOfPurpleChargesCompleted = 0;

        private float progressTimelineTargetTime = 0;
        private float currentProgressTimelineTime = 0;
        private float currentProgressTimelineVelocity = 0;
        /// <summary>
        /// Latch so completion fires once and the director is no longer written afterwards.
        /// </summary>
        private bool releasedProgressTimelineToRunToEnd = false;

        private InputControllerSomerville.eControlType blueChargeButton = InputControllerSomerville.eControlType.ContextActionPrimaryCharge;
        private InputControllerSomerville.eControlType redChargeButton = InputControllerSomerville.eControlType.ContextActionSecondaryCharge;

        /// <summary>
        /// purpleInputValue is non-zero only when both buttons are held, and in that case blue and
        /// red are forced to zero.
        /// </summary>
        private float blueInputValue;
        private float redInputValue;
        private float purpleInputValue;

        /// <summary>
        /// Order matters: input is read before the state uses it, the state advances before the
        /// timeline reads the completed count, and the glow is drawn from the final state of the
        /// frame.
        /// </summary>
        private void Update()
        {
            UpdateInputValues();
            UpdateGameState();
            UpdateProgressTimeline();
            UpdateMaterials();
        }

        private void UpdateGameState()
        {
            switch (gameplayState)
            {
                case eState.AwaitingBlueCharge:
                    // Holding both buttons zeroes blueInputValue, so in this stage the blue charge
                    // drains instead of filling.
                    if (blueInputValue > 0)
                    {
                        // Example: at 60 fps with a 0.5 s duration each frame adds about 0.033, so
                        // about 30 frames of holding reach 1.
                        currentChargeAmount += Time.deltaTime / blueStageChargeDuration;
                    }
                    else
                    {
                        // Releasing drains at the same rate it fills, clamped so the charge never
                        // goes below zero.
                        currentChargeAmount = Mathf.Max(0f, currentChargeAmount - Time.deltaTime / blueStageChargeDuration);
                    }
                    if (currentChargeAmount >= 1)
                    {
                        // Any overshoot past 1 is discarded so the next stage starts empty.
                        currentChargeAmount = 0;
                        timeSpentOnCurrentStage = 0;
                        gameplayState = eState.DelayAfterBlueCharge;
                    }
                    break;
                case eState.DelayAfterBlueCharge:
                    timeSpentOnCurrentStage += Time.deltaTime;
                    if (timeSpentOnCurrentStage >= delayBeforeRedStage)
                    {
                        timeSpentOnCurrentStage = 0;
                        gameplayState = eState.AwaitingRedCharge;
                    }
                    break;
                case eState.AwaitingRedCharge:
                    // As with blue, holding both buttons here zeroes redInputValue, so only red
                    // alone fills this stage.
                    if (redInputValue > 0)
                    {
                        currentChargeAmount += Time.deltaTime / redStageChargeDuration;
                    }
                    else
                    {
                        currentChargeAmount = Mathf.Max(0f, currentChargeAmount - Time.deltaTime / redStageChargeDuration);
                    }
                    if (currentChargeAmount >= 1)
                    {
                        currentChargeAmount = 0;
                        timeSpentOnCurrentStage = 0;
                        gameplayState = eState.DelayAfterRedCharge;
                    }
                    break;
                case eState.DelayAfterRedCharge:
                    timeSpentOnCurrentStage += Time.deltaTime;
                    if (timeSpentOnCurrentStage >= delayBeforePurpleStage)
                    {
                        timeSpentOnCurrentStage = 0;
                        gameplayState = eState.AwaitingPurpleCharge;
                    }
                    break;
                case eState.AwaitingPurpleCharge:
                    // Filled only while both buttons exceed the 0.1 threshold.
                    if (purpleInputValue > 0)
                    {
                        currentChargeAmount += Time.deltaTime / purpleChargeDuration;
                    }
                    else
                    {
                        currentChargeAmount = Mathf.Max(0f, currentChargeAmount - Time.deltaTime / purpleChargeDuration);
                    }
                    if (currentChargeAmount >= 1)
                    {
                        currentChargeAmount = 0;
                        timeSpentOnCurrentStage = 0;
                        gameplayState = eState.DelayAfterPurpleCharge;
                    }
                    break;
                case eState.DelayAfterPurpleCharge:
                    timeSpentOnCurrentStage += Time.deltaTime;
                    if (timeSpentOnCurrentStage >= delayBeforeReturnToBlueStage)
                    {
                        timeSpentOnCurrentStage = 0;
                        gameplayState = eState.AwaitingBlueCharge;
                        // The count rises only after the post-purple delay, so the timeline
                        // advances at the start of the next cycle rather than the moment purple
                        // fills.
                        ++numberOfPurpleChargesCompleted;
                    }
                    break;
                default:
                    break;
            }
        }

        private void UpdateProgressTimeline()
        {
            if (progressTimeline == null)
            {
                return;
            }

            // Example: a 45 s director, 5 s zoom-out and 8 required charges give 5 s per charge,
            // so after 3 charges the target is 3 * 5 + 5 = 20 s.
            float timePerPurpleCharge = ((float)progressTimeline.OurPlayableDirector.duration - timelineInitialZoomOutTime) / numberOfPurpleChargesRequiredToFinishTimeline;
            progressTimelineTargetTime = (numberOfPurpleChargesCompleted * timePerPurpleCharge) + timelineInitialZoomOutTime;
            // The velocity field carries SmoothDamp's state between frames; resetting it would
            // make the easing jump.
            currentProgressTimelineTime = Mathf.SmoothDamp(currentProgressTimelineTime, progressTimelineTargetTime, ref currentProgressTimelineVelocity, timelineDamping / currentGameplaySpeed);
            if (!releasedProgressTimelineToRunToEnd)
            {
                if (!debugStopSettingTimelineTime)
                {
                    progressTimeline.OurPlayableDirector.time = currentProgressTimelineTime;
                }
            }
            // This checks the director's actual time, and fires once when it first comes
            // within the threshold of the end.
            if (!releasedProgressTimelineToRunToEnd && progressTimeline.OurPlayableDirector.time > progressTimeline.OurPlayableDirector.duration - completedWhenTimelineIsThisCloseToEnd)
            {
                releasedProgressTimelineToRunToEnd = true;
                // Runs once because the latch is set first; from then on the director's time is no
                // longer overwritten.
                EventManager.FireEvent(gameObject, completionEvent);
            }
        }

        private void UpdateInputValues()
        {
            bool blueInputJustPressed = false;
            bool redInputJustPressed = false;

            // When input is not allowed the previous values are not cleared, so a stage keeps
            // charging or draining with the last values read.
            if (IsPlayerInputAllowed())
            {
                blueInputValue = GetInput(blueChargeButton, out blueInputJustPressed);
                redInputValue = GetInput(redChargeButton, out redInputJustPressed);

                // Purple needs both above 0.1, while a single colour counts from any value above
                // zero.
                if (blueInputValue > .1f && redInputValue > .1f)
                {
                    // Example: blue 0.8 and red 0.5 give purple 0.8; UpdateGameState only checks
                    // that it is above zero.
                    purpleInputValue = Mathf.Max(blueInputValue, redInputValue);
                    blueInputValue = 0f;
                    redInputValue = 0f;
                }
                else
                {
                    purpleInputValue = 0; 
                }
            }
        }

        private bool IsPlayerInputAllowed()
        {
            // Input is allowed only when the game and main player are ready and the player's
            // status permits the PlayerInput action.
            if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
            {
                return true;
            }

            return false;
        }

        private float GetInput(InputControllerSomerville.eControlType input, out bool pressedOnThisFrame)
        {
            float inputValue;
            // The first call supplies the pressed-this-frame flag; the second overwrites
            // inputValue with the held value, which is what gets returned.
            pressedOnThisFrame = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out inputValue, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, out inputValue, InputControllerSomerville.eTrigger.OnHeld);
            return inputValue;
        }

        private void UpdateMaterials()
        {
            if (SedimentGlow == null)
            {
                return;
            }

            // All three strengths are cleared first, so the Delay states show no glow and only the
            // active stage's colour is lit.
            SedimentGlow.SetBlueStrength(0);
            SedimentGlow.SetRedStrength(0);
            SedimentGlow.SetPurpleStrength(0);

            switch (gameplayState)
            {
                case eState.AwaitingBlueCharge:
                    SedimentGlow.SetBlueStrength(currentChargeAmount);
                    break;
                case eState.AwaitingRedCharge:
                    SedimentGlow.SetRedStrength(currentChargeAmount);
                    break;
                case eState.AwaitingPurpleCharge:
                    SedimentGlow.SetPurpleStrength(currentChargeAmount);
                    break;
            }
        }
    }
}
