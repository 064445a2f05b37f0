using UnityEngine;
using TMPro;

namespace brivatia
{
    /// <summary>
    /// Extends the base CommunicationStates so that the Communication Council can be forced into injury when the purple power button is held for a certain length of time
    /// </summary>
    public class CouncilCommunicationStates : DroneCommunicationStates
    {
        /// <summary>
        /// Shown only while the council is in minor confusion; OnUpdate toggles it every update to
        /// match the state.
        /// </summary>
        [Header("Council Specific")]
        public GameObject m_EnableOnMinorConfusion;
        public EntityComponentDroneCommunicationAnimation droneCommunicationAnimationOverride;

        [Header("Injured Values")]
        public float m_InjuredBuildUpTime = 2.0f;
        public float m_InjuredDuration = 4.0f;

        public EventData preventInjuriesAfterThisEvent;

        private bool allowInjuries = true;

        /// <summary>
        /// Used as a relay for the Purple Power Slot Machine to display the most recent dialout correctly
        /// </summary>
        private DialogueSequence m_MostRecentDialogueSequence;

        /// <summary>
        /// Replaces the base initialisation so the council uses the animation component assigned in
        /// the inspector. The communication layer index is looked up only when an animator is
        /// assigned.
        /// </summary>
        protected override void EnsureInitialised()
        {
            droneCommunicationAnimation = droneCommunicationAnimationOverride;

            if (visualsAnimator)
            {
                visualsAnimatorCommunicationLayer = visualsAnimator.GetLayerIndex("Communication");
            }
        }
        protected override void Awake()
        {
            base.Awake();

            //Subscribe to when the purple power button is held
            CommunicationSequenceManager.OnPurplePowerHeld += OnPurplePowerHeld;
            //Subscribe to when the purple power button is released
            CommunicationSequenceManager.OnPurplePowerReleased += OnPurplePowerReleased;
        }
        void Start()
        {
            if (preventInjuriesAfterThisEvent != null)
            {
                EventManager.AddEventListener(preventInjuriesAfterThisEvent, SetInjuriesDisallowed);
            }
        }
        public override void OnUpdate(float elapsed)
        {
            Utils.EnsureActive(m_EnableOnMinorConfusion, CurrentState == State.Signalling_Minor_Confusion);
        }
        protected override void DoDebugUI()
        {
            string text;

            if(GetCommsDebug(out text))
            {
                m_DebugText.text = text;
            }
        }
        /// <summary>
        /// The injured state lasts m_InjuredDuration seconds from the moment it is entered, then
        /// forces a return to Idle.
        /// </summary>
        protected override void Communication_Signalling_Injured(ref State triggerNextState)
        {
            base.Communication_Signalling_Injured(ref triggerNextState);

            //If the Council is injured again whilst it's already hurt, reset the timer
            if (StateChanged)
            {
                // Restarting the timer on each entry means a fresh injury always gets the full
                // duration.
                m_StateStartTimer = Time.time;
            }

            //If the injury state has expired, trigger a return to the idle state
            if (Time.time > (m_StateStartTimer + m_InjuredDuration))
            {
                triggerNextState = State.Idle;
            }
        }

        /// <summary>
        /// Records that the purple power has been pressed
        /// </summary>
        private void OnPurplePowerHeld()
        {
            m_PurplePowerHeld = true;
            m_PurplePowerHoldStartTime = Time.time;
        }

        /// <summary>
        /// Releasing the button steps the council back down. Minor panic returns to whatever state
        /// preceded it, and major panic drops to attention. Injury is left to time out by itself.
        /// Nothing happens here once injuries are disallowed.
        /// </summary>
        private void OnPurplePowerReleased()
        {
            m_PurplePowerHeld = false;

            if (allowInjuries)
            {
                if (CurrentState == State.Signalling_Minor_Panic)
                {
                    ForceOverrideState = PreviousState;
                }
                else if(CurrentState == State.Signalling_Major_Panic)
                {
                    ForceOverrideState = State.Signalling_Attention;
                }
            }
        }
        /// <summary>
        /// The thresholds add up, measured from when the button was pressed. For example, with
        /// minor 1s, major 1s and injured 2s, minor panic starts after 1s, major after 2s and
        /// injury after 4s. The state guards stop each branch re-forcing a state the council is
        /// already in or has passed. Because the branches are checked in order, each stage is
        /// reached through the one before it.
        /// </summary>
        private void PurplePowerCheck()
        {
            if (!allowInjuries)
            {
                return;
            }

            if (m_PurplePowerHeld &&
                        Time.time > m_PurplePowerHoldStartTime + m_MinorPanicBuildUpTime &&
                        CurrentState != State.Signalling_Minor_Panic &&
                        CurrentState != State.Signalling_Major_Panic &&
                        CurrentState != State.Signalling_Injured)
            {
                ForceOverrideState = State.Signalling_Minor_Panic;
            }
            else if (m_PurplePowerHeld &&
                        Time.time > m_PurplePowerHoldStartTime + m_MinorPanicBuildUpTime + m_MajorPanicBuildUpTime &&
                        CurrentState != State.Signalling_Major_Panic &&
                        CurrentState != State.Signalling_Injured)
            {
                ForceOverrideState = State.Signalling_Major_Panic;
            }
            else if (m_PurplePowerHeld &&
                        Time.time > m_PurplePowerHoldStartTime + m_MinorPanicBuildUpTime + m_MajorPanicBuildUpTime + m_InjuredBuildUpTime &&
                        CurrentState != State.Signalling_Injured)
            {
                ForceOverrideState = State.Signalling_Injured;
            }
        }
        /// <summary>
        /// A null active sequence never clears the stored one, so the last dialogue stays available
        /// after it ends.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            PurplePowerCheck();

            if (ActiveDialogSequence != null)
            {
                m_MostRecentDialogueSequence = ActiveDialogSequence;
            }
        }
        /// <summary>
        /// Used as a relay for the Purple Power Slot Machine to display the most recent dialout correctly
        /// </summary>
        public DialogueSequence GetMostRecentDialogueSequence()
        {
            return m_MostRecentDialogueSequence;
        }
        /// <summary>
        /// This is one-way: nothing in this class sets allowInjuries back to true.
        /// </summary>
        private void SetInjuriesDisallowed()
        {
            allowInjuries = false;
        }
        public bool AreInjuriesAllowed()
        {
            return allowInjuries;
        }
        /// <summary>
        /// Unsubscribes in both OnDestroy and OnDisable. Removing a handler that is not subscribed
        /// has no effect, so running both is harmless.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unsubscribe from the purple power button being held
            CommunicationSequenceManager.OnPurplePowerHeld -= OnPurplePowerHeld;

            // Unsubscribe from the purple power button being released
            CommunicationSequenceManager.OnPurplePowerReleased -= OnPurplePowerReleased;
        }
        private void OnEnable()
        {
            // Resubscribe after being disabled; removing first avoids a double subscription after Awake
            CommunicationSequenceManager.OnPurplePowerHeld -= OnPurplePowerHeld;
            CommunicationSequenceManager.OnPurplePowerHeld += OnPurplePowerHeld;
            CommunicationSequenceManager.OnPurplePowerReleased -= OnPurplePowerReleased;
            CommunicationSequenceManager.OnPurplePowerReleased += OnPurplePowerReleased;
        }
        protected override void OnDisable()
        {
            base.OnDisable();

            // Unsubscribe from the purple power button being held
            CommunicationSequenceManager.OnPurplePowerHeld -= OnPurplePowerHeld;

            // Unsubscribe from the purple power button being released
            CommunicationSequenceManager.OnPurplePowerReleased -= OnPurplePowerReleased;
        }
    }
}
