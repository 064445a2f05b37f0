/*
 * Drives a drone's communication visuals from the state machine in CommunicationStatesBase. Each
 * state override does its entry work while StateChanged is true: it starts or stops the drone's
 * EntityComponentDroneCommunicationAnimation and fires the matching trigger on visualsAnimator,
 * then defers to the base logic. The signalling "Behaviour" overrides report they are finished
 * once the matching Animator state on the "Communication" layer has played through once. The drone
 * entity and its animation component are resolved lazily from the parent GameObject the first time
 * they are needed. Sequence playback, including repeating heard words, is delegated to the
 * animation component's UpdateSequence.
 */
using Brivatia;
using UnityEngine;
using TMPro;

namespace brivatia
{
    public class DroneCommunicationStates : CommunicationStatesBase
    {
        /// <summary>
        /// Animator trigger names, passed by string to SetTrigger and ResetTrigger, so they have to
        /// match trigger parameters on visualsAnimator's controller for its transitions to fire.
        /// </summary>
        public static string trigger_CommunicationIdle             = "CommunicationIdle";
        public static string trigger_CommunicationSignalAttention  = "CommunicationSignalAttention";
        public static string trigger_CommunicationAskQuestion      = "CommunicationAskQuestion";
        public static string trigger_CommunicationWaitForResponse  = "CommunicationWaitForResponse";
        public static string trigger_CommunicationListen           = "CommunicationListen";
        public static string trigger_CommunicationWordHeard        = "CommunicationWordHeard";
        public static string trigger_CommunicationMinorUnderstand  = "CommunicationMinorUnderstand";
        public static string trigger_CommunicationMajorUnderstand  = "CommunicationMajorUnderstand";
        public static string trigger_CommunicationMinorConfused    = "CommunicationMinorConfused";
        public static string trigger_CommunicationMajorConfused    = "CommunicationMajorConfused";

        [Header("Drone Specific")]
        public Animator visualsAnimator = null;

        /// <summary>
        /// Doubles as the initialised flag: EnsureInitialised returns early once this is non-null.
        /// </summary>
        private EntityBase droneEntity = null;
        protected EntityComponentDroneCommunicationAnimation droneCommunicationAnimation = null;
        /// <summary>
        /// Keeps its default of 0 until EnsureInitialised resolves the drone entity.
        /// </summary>
        protected int visualsAnimatorCommunicationLayer;
        /// <summary>
        /// Short-name hashes of Animator states, compared against AnimatorStateInfo.shortNameHash
        /// by IsAnimatorStateStarted and IsAnimatorStateComplete.
        /// </summary>
        private readonly int SignallingAttentionStateName = Animator.StringToHash("SignallingAttention");
        private readonly int RepeatingResponseStateName = Animator.StringToHash("RepeatingResponse");
        private readonly int MinorUnderstandingStateName = Animator.StringToHash("MinorUnderstanding");
        private readonly int MajorUnderstandingStateName = Animator.StringToHash("MajorUnderstanding");
        private readonly int MinorConfusionStateName = Animator.StringToHash("MinorConfusion");
        private readonly int MajorConfusionStateName = Animator.StringToHash("MajorConfusion");

        /// <summary>
        /// While the entity cannot be resolved, droneEntity stays null, so the lookup is retried on
        /// every call.
        /// </summary>
        protected virtual void EnsureInitialised()
        {
            if (droneEntity)
                return;

            // Resolves from transform.parent, so this component has to sit on a child of the
            // drone's GameObject.
            droneEntity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(transform.parent.gameObject);
            if (droneEntity)
            {
                droneCommunicationAnimation = droneEntity.GetEntityComponent<EntityComponentDroneCommunicationAnimation>();
                visualsAnimatorCommunicationLayer = visualsAnimator.GetLayerIndex("Communication");
            }
        }

        /// <summary>
        /// Both wrappers are silent no-ops when no animation component was found on the drone.
        /// </summary>
        private void TryStopCommunication()
        {
            EnsureInitialised();
            if (droneCommunicationAnimation)
                droneCommunicationAnimation.StopCommunication();
        }

        private void TryStartCommunication()
        {
            EnsureInitialised();
            if (droneCommunicationAnimation)
                droneCommunicationAnimation.StartCommunication();
        }

        /// <summary>
        /// Called only on entering idle, so that triggers set earlier and not yet consumed by the
        /// Animator cannot fire a stale transition after the drone returns to idle.
        /// </summary>
        protected void ResetAllTriggers()
        {
            visualsAnimator.ResetTrigger(trigger_CommunicationIdle);
            visualsAnimator.ResetTrigger(trigger_CommunicationSignalAttention);
            visualsAnimator.ResetTrigger(trigger_CommunicationAskQuestion);
            visualsAnimator.ResetTrigger(trigger_CommunicationWaitForResponse);
            visualsAnimator.ResetTrigger(trigger_CommunicationListen);
            visualsAnimator.ResetTrigger(trigger_CommunicationWordHeard);
            visualsAnimator.ResetTrigger(trigger_CommunicationMinorUnderstand);
            visualsAnimator.ResetTrigger(trigger_CommunicationMajorUnderstand);
            visualsAnimator.ResetTrigger(trigger_CommunicationMinorConfused);
            visualsAnimator.ResetTrigger(trigger_CommunicationMajorConfused);
        }

        #region State Behaviours
        /// <summary>
        /// Entering idle is the only entry that stops the animation component, and it clears
        /// pending triggers before setting the idle one.
        /// </summary>
        protected override void Communication_Idle(ref State triggerNextState)
        {
            // The entry actions run only while StateChanged is true; the base call after the block
            // runs on every call.
            if (StateChanged)
            {
                TryStopCommunication();
                ResetAllTriggers();
                visualsAnimator.SetTrigger(trigger_CommunicationIdle);
            }
            
            base.Communication_Idle(ref triggerNextState);
        }

        /// <summary>
        /// Returns false until the SignallingAttention Animator state is current and past one full
        /// play, which is how this state reports that it has finished.
        /// </summary>
        protected override bool Communication_Signalling_Attention_Behaviour()
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationSignalAttention);
            }

            return IsAnimatorStateComplete(SignallingAttentionStateName);
        }

        protected override void Communication_Asking_Question(ref State triggerNextState)
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationAskQuestion);
            }
            
            base.Communication_Asking_Question(ref triggerNextState);
        }

        /// <summary>
        /// Does not call EnsureInitialised itself, so it relies on an earlier state entry having
        /// resolved the component. Without the component it returns true at once; otherwise it
        /// returns the result of UpdateSequence.
        /// </summary>
        protected override bool Communication_Iterate_Sequence(CommunicationSequence.Power[] sequence, float[] durations, bool resetSequence, bool isRepeatingPlayer)
        {
            if (!droneCommunicationAnimation)
                return true;

            return droneCommunicationAnimation.UpdateSequence(sequence, durations, resetSequence, isRepeatingPlayer);
        }

        protected override void Communication_Waiting_For_Response(ref State triggerNextState)
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationWaitForResponse);
            }
            
            base.Communication_Waiting_For_Response(ref triggerNextState);
        }

        protected override void Communication_Listening_To_Response(ref State triggerNextState)
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationListen);
            }

            base.Communication_Listening_To_Response(ref triggerNextState);
        }

        protected override void Communication_Signalling_Word_Recieved(ref State triggerNextState)
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationWordHeard);
            }

            base.Communication_Signalling_Word_Recieved(ref triggerNextState);
        }

        /// <summary>
        /// Registering a response has no drone visual, so it reports done on the first call.
        /// </summary>
        protected override bool Communication_Registering_Response_Behaviour()
        {
            return true;
        }

        /// <summary>
        /// The four understanding and confusion behaviours follow the same pattern: they fire their
        /// trigger on entry, then wait for their own Animator state to complete.
        /// </summary>
        protected override bool Communication_Signalling_Minor_Understanding_Behaviour()
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationMinorUnderstand);
            }

            return IsAnimatorStateComplete(MinorUnderstandingStateName);
        }

        protected override bool Communication_Signalling_Major_Understanding_Behaviour()
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationMajorUnderstand);
            }

            return IsAnimatorStateComplete(MajorUnderstandingStateName);
        }

        protected override bool Communication_Signalling_Minor_Confusion_Behaviour()
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationMinorConfused);
            }

            return IsAnimatorStateComplete(MinorConfusionStateName);
        }

        protected override bool Communication_Signalling_Major_Confusion_Behaviour()
        {
            if (StateChanged)
            {
                TryStartCommunication();
                visualsAnimator.SetTrigger(trigger_CommunicationMajorConfused);
            }

            return IsAnimatorStateComplete(MajorConfusionStateName);
        }

        /// <summary>
        /// Visuals are switched to listening only when the base state machine accepted the forced
        /// change; on false nothing here happens.
        /// </summary>
        public override bool TryAndForceListeningState()
        {
            var ret = base.TryAndForceListeningState();
            if (ret)
            {
                TryStartCommunication();
                if (visualsAnimator)
                    visualsAnimator.SetTrigger(trigger_CommunicationListen);
            }

            return ret;
        }

        /// <summary>
        /// Also returns true while the Animator is transitioning into the state, because the next
        /// state is checked as well.
        /// </summary>
        private bool IsAnimatorStateStarted(int nameHash)
        {
            var stateInfo = visualsAnimator.GetCurrentAnimatorStateInfo(visualsAnimatorCommunicationLayer);

            // Check if is desired state
            if (stateInfo.shortNameHash == nameHash)
                return true;

            // Try get next state and check if that is then the desired state
            //  This is to stop a 1 frame delay when starting a state
            return visualsAnimator.GetNextAnimatorStateInfo(visualsAnimatorCommunicationLayer).shortNameHash == nameHash;
        }

        /// <summary>
        /// During a transition into the state, the current state is still the old one, so this
        /// returns false. For example, a 0.5 s clip gives a normalizedTime of 0.8 after 0.4 s
        /// (false) and 1.1 after 0.55 s (true).
        /// </summary>
        private bool IsAnimatorStateComplete(int nameHash)
        {
            var stateInfo = visualsAnimator.GetCurrentAnimatorStateInfo(visualsAnimatorCommunicationLayer);

            // Check if is desired state
            if (stateInfo.shortNameHash != nameHash)
                return false;

            // Normalized time passes 1 once the clip has played through once, whatever its length.
            return stateInfo.normalizedTime > 1f;
        }
        #endregion

        #region Other
        /// <summary>
        /// Shows nothing until droneEntity has been resolved. If the drone has a cleaner-drone
        /// brain, that brain writes the debug text. Otherwise the text is red and shows the state
        /// name; while asking a question it shows the active sequence name in quotes, or, without
        /// one, the state followed by the dialog sequence name.
        /// </summary>
        protected override void DoDebugUI()
        {
            if(!droneEntity)
                return;
            
            var brain = droneEntity.GetEntityComponent<EntityComponentAICleanerDroneBrain>();
            if (brain)
                brain.DoDebugUI(m_DebugText);
            else
            {
                m_DebugText.color   = Color.red;
                m_DebugText.text    = CurrentState.ToString();
                if (CurrentState == State.Asking_Question)
                {
                    if (ActiveSequence)
                        m_DebugText.text = $"\"{ActiveSequence.name}\"";
                    else
                        m_DebugText.text = CurrentState.ToString() + ": " + ActiveDialogSequence.name;
                }
            }
        }

        /// <summary>
        /// Uses the started check rather than the complete check, so repeating can begin on the
        /// same frame the RepeatingResponse transition starts.
        /// </summary>
        protected override bool IsReadyToRepeatResponse()
        {
            return IsAnimatorStateStarted(RepeatingResponseStateName);
        }

        /// <summary>
        /// Returns true, meaning nothing left to show, when the animation component is missing or
        /// there is no word at the current repeat index.
        /// </summary>
        protected override bool UpdateRepeatSequenceVisuals(float elapsed)
        {
            if (droneCommunicationAnimation == null)
                return true;
    
            // An index of -1 or one equal to Count gives null. With three heard words, only the
            // indices 0 to 2 select a command.
            var command = (currentRepeatingWordIndex >= 0 && currentRepeatingWordIndex < sentenceHeard.Count) ?
                sentenceHeard[currentRepeatingWordIndex] : null;
            if (command == null)
                return true;
    
            // triggerNextWordToRepeat is passed as the reset flag so the component restarts for a
            // new word, and true marks this as the repeating player.
            return droneCommunicationAnimation.UpdateSequence(command.sequence, command.durations, triggerNextWordToRepeat, true);
        }
        #endregion
    }
}
