/*
 * A full-screen fade to black, run as a state machine and started or cancelled by events. The
 * trigger event starts fading from Idle, or resumes it while a cancel is in progress. The cancel
 * event reverses the fade only while it is fading to black. At full black the component fires an
 * outgoing event, holds for blackScreenDuration, fires a reveal event, restores input and fades
 * back out to Finished, where it ignores further events. A raw linear fade value is shaped by
 * alphaCurve and then smoothed. The smoothed value drives the overlay alpha, the state changes,
 * the input block and the optional transmitter; AudioVolumeScale reads the raw value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    public class RealityLayersSofaFade : MonoBehaviour
    {
        enum eFadeState { Idle, FadingToBlack, CancellingFade, BlackScreen, FadingToFinalScene, Finished }

        [Header("Timing")]
        public float fadeToBlackDuration = 8;
        public float cancelFadeDuration = 3;
        public float blackScreenDuration = 6;
        public float fadeToFinalSceneDuration = 8;

        [Header("Curve")]
        public AnimationCurve alphaCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public Image screenOverlayImage;
        public float smoothing = 1;

        [Header("Blocking Input")]
        [Range(0, 1)] public float blockInputWhenFadeReachesOpacity = 0.9f;

        [Header("Control Events")]
        public EventData m_TriggerFadeEvent;
        public EventData m_CancelFadeEvent;

        [Header("Outgoing Events")]
        public EventData m_SendEventWhenFadedToBlack;
        public EventData m_SendEventWhenRevealingFinalScene;

        [Header("Optionally Transmit Fade Value")]
        [AddButton(AddTo.Self)] public SceneCommunicatorTransmitter optionalTransmitter;

        Color fadeColour;
        /// <summary>
        /// The raw, linear fade position, kept between 0 and 1 by IncrementFade.
        /// </summary>
        float currentFadeValue;
        /// <summary>
        /// The curve-shaped, smoothed value that every visible effect and state change reads.
        /// </summary>
        float currentFadeValueSmoothed;
        float currentFadeVelocity;
        float timeSpentOnBlackScreen;

        bool hasBlockedInput;

        eFadeState state;

        private void Start()
        {
            // The overlay's starting colour is captured here, so its RGB is kept and only the
            // alpha is rewritten later.
            EventManager.AddEventListener(m_TriggerFadeEvent, StartFade);
            EventManager.AddEventListener(m_CancelFadeEvent, CancelFade);
            fadeColour = screenOverlayImage.color;
        }

        void Update()
        {
            switch (state)
            {
                case eFadeState.FadingToBlack:
                    IncrementFade(Time.deltaTime / fadeToBlackDuration);
                    // The smoothed value only follows alphaCurve, so reaching BlackScreen needs a
                    // curve that evaluates to 1 at its end.
                    if (currentFadeValueSmoothed >= 1)
                    {
                        state = eFadeState.BlackScreen;
                        if (m_SendEventWhenFadedToBlack)
                        {
                            EventManager.FireEvent(gameObject, m_SendEventWhenFadedToBlack);
                        }
                    }
                    // hasBlockedInput stops input from being disabled again on every frame after
                    // the opacity threshold is passed.
                    if (!hasBlockedInput && currentFadeValueSmoothed >= blockInputWhenFadeReachesOpacity)
                    {
                        SetPlayerInputEnabled(false);
                    }
                    break;

                case eFadeState.CancellingFade:
                    // Reversal starts from the current raw value. A cancel at raw 0.5 with
                    // cancelFadeDuration 3 takes 1.5 seconds to clear, not the full duration.
                    IncrementFade(-Time.deltaTime / cancelFadeDuration);
                    if (currentFadeValueSmoothed <= 0)
                    {
                        state = eFadeState.Idle;
                        // Input is restored only if the threshold was reached before the cancel.
                        if (hasBlockedInput)
                        {
                            SetPlayerInputEnabled(true);
                        }
                    }
                    break;

                case eFadeState.BlackScreen:
                    timeSpentOnBlackScreen += Time.deltaTime;
                    if (timeSpentOnBlackScreen >= blackScreenDuration)
                    {
                        state = eFadeState.FadingToFinalScene;
                        if (m_SendEventWhenRevealingFinalScene)
                        {
                            EventManager.FireEvent(gameObject, m_SendEventWhenRevealingFinalScene);
                        }
                        // Input returns when the reveal begins, while the screen is still fully
                        // black.
                        SetPlayerInputEnabled(true);
                    }
                    break;

                case eFadeState.FadingToFinalScene:
                    // Example: fadeToFinalSceneDuration 8 takes a full raw fade of 1 back to 0 in
                    // 8 seconds.
                    IncrementFade(-Time.deltaTime / fadeToFinalSceneDuration);
                    if (currentFadeValueSmoothed <= 0)
                    {
                        state = eFadeState.Finished;
                    }
                    break;
            }

            // Runs in every state, including Idle and Finished, so the overlay always matches the
            // smoothed value.
            UpdateScreenOverlay();
        }

        void IncrementFade(float increment)
        {
            currentFadeValue = Mathf.Clamp01(currentFadeValue + increment);
            float currentFadeValueTarget = alphaCurve.Evaluate(currentFadeValue);
            // With a smooth time of one frame's deltaTime, the smoothed value trails the curve
            // target only slightly.
            currentFadeValueSmoothed = Mathf.SmoothDamp(currentFadeValueSmoothed, currentFadeValueTarget, ref currentFadeVelocity, Time.deltaTime);

            // Unity's bool conversion skips this when no transmitter is assigned or it has been
            // destroyed.
            if (optionalTransmitter)
            {
                optionalTransmitter.OnTransmit(currentFadeValueSmoothed);
            }
        }

        void UpdateScreenOverlay()
        {
            // The overlay object is switched off at zero alpha and toggled only when its
            // visibility changes.
            bool isVisible = currentFadeValueSmoothed > 0;
            if (screenOverlayImage.gameObject.activeSelf != isVisible)
            {
                screenOverlayImage.gameObject.SetActive(isVisible);
            }

            if (isVisible)
            {
                Color newFadeColour = fadeColour;
                newFadeColour.a = currentFadeValueSmoothed;
                screenOverlayImage.color = newFadeColour;
            }
        }

        void StartFade()
        {
            // A trigger during CancellingFade resumes fading to black from the current value.
            // Triggers in later states are ignored.
            if (state == eFadeState.Idle || state == eFadeState.CancellingFade)
            {
                state = eFadeState.FadingToBlack;
            }
        }

        void CancelFade()
        {
            if (state == eFadeState.FadingToBlack)
            {
                state = eFadeState.CancellingFade;
            }
        }

        void SetPlayerInputEnabled(bool enabled)
        {
            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.MoveAround, enabled);
            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, enabled);
            // Records whether the last call disabled input, so CancellingFade knows whether to
            // restore it.
            hasBlockedInput = !enabled;
        }

        public float AudioVolumeScale
        {
            // Uses the raw value, not the curve-shaped one. A raw fade of 0.25 gives a volume
            // scale of 0.75.
            get { return 1 - currentFadeValue; }
        }

        void OnDestroy()
        {
            // Removing listeners only for assigned events avoids passing an empty reference.
            if (m_TriggerFadeEvent)
            {
                EventManager.RemoveEventListener(m_TriggerFadeEvent);
            }
            if (m_CancelFadeEvent)
            {
                EventManager.RemoveEventListener(m_CancelFadeEvent);
            }
        }

        void OnValidate()
        {
            // Editor clamping keeps every duration positive, so the divisions in Update never
            // divide by zero or flip sign.
            if (fadeToBlackDuration <= 0)
            {
                fadeToBlackDuration = 0.001f;
            }
            if (cancelFadeDuration <= 0)
            {
                cancelFadeDuration = 0.001f;
            }
            if (blackScreenDuration <= 0)
            {
                blackScreenDuration = 0.001f;
            }
            if (fadeToFinalSceneDuration <= 0)
            {
                fadeToFinalSceneDuration = 0.001f;
            }
        }
    }
}
