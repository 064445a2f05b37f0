/*
 * Recognises one button sequence as a combo through a frame-driven state machine. Each input must
 * be held and then released, and a wrong input or a gap longer than maximumTimeTwixtInputs sends
 * the machine back through Reset. A full match stays in FullInputDetected for remainActivePeriod
 * or until IsActivated clears it. OnStart must run first, since the default state None has no case
 * and never advances. Each OnUpdate call makes at most one transition.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	//Note: this works with analog inputs in a loose way currently, it should really resolve analog inputs to digital as they cycle past key points
    public class GameInputCombo : MonoBehaviour
    {
        public enum eState
        {
            None,
            Reset,
            Ready,
            InputDetected,
            RecordInputOnRelease,
            InProgress, // when you should be seeing something happen
            InputTooSlow,
            WrongInputDetected,
            FullInputDetected
        };

        public List<InputControllerSomerville.eControlType> inputSequence;
        [Header("How long once activated can a script read this")]
        public float remainActivePeriod = 0.2f;
        /// <summary>
        /// Limits both how long one input may be held and how long the player may wait before the
        /// next one.
        /// </summary>
        public float maximumTimeTwixtInputs = 0.5f;
        public List<InputControllerSomerville.eControlType> extraInputsThatBreakCombo;
        /// <summary>
        /// Built in OnStart from extraInputsThatBreakCombo plus every input of the sequence. Any
        /// held entry other than the one expected next breaks the combo.
        /// </summary>
        List<InputControllerSomerville.eControlType> allInputsThatBreakCombo = new List<InputControllerSomerville.eControlType>();
        eState state;
        /// <summary>
        /// Seconds spent in the current state, zeroed on every transition.
        /// </summary>
        float stateTimer;
        /// <summary>
        /// Position in inputSequence of the input being waited for.
        /// </summary>
        int currentItemIndex;
        /// <summary>
        /// Set by IsActivated to let the game end the active period early.
        /// </summary>
        bool gameRequestedClear = false;

        //Communication
        [HeaderAttribute("If this is a Communication Command")]
        public PROTO_CommunicationManager.Command communicationCommand;

        public InputControllerSomerville.eControlType comboInputType = InputControllerSomerville.eControlType.Combo_00_DoorA;

        public void OnStart()
        { 
            state = eState.Ready;
            stateTimer = 0.0f;
            currentItemIndex = 0;
            gameRequestedClear = false;
            // Sequence inputs are added only if not already present; extra inputs are added as
            // given.
            allInputsThatBreakCombo.AddRange(extraInputsThatBreakCombo);
            foreach (var item in inputSequence)
            {
                if(!allInputsThatBreakCombo.Contains(item))
                {
                    allInputsThatBreakCombo.Add(item);
                }
            } 
        }

        public void OnUpdate(float elapsed)
        {
            var input_controller = AppManagerSomerville.singleton.inputControllerManager.currentInputController;
            if (!input_controller) {
                return;
            }

            // None means no transition on this call, so the timer keeps running.
            eState newState = eState.None;
            switch (state)
            {
                case eState.Reset:
                {
                    currentItemIndex = 0;
					newState = eState.Ready;
					break;
				}
                case eState.Ready:
                {
                    // Always checks the first entry, so inputSequence needs at least one entry.
                    if (IsInputDetected(input_controller,0))
                    {
                        newState = eState.InputDetected;
                    }
                    break;
                }
                case eState.InputDetected:
                {
                    if (!IsInputDetected(input_controller,currentItemIndex))
                    {
                        newState = eState.RecordInputOnRelease;
                        // Holding an input longer than maximumTimeTwixtInputs aborts the combo on
                        // release.
                        if (stateTimer > maximumTimeTwixtInputs)
                        {
                            newState = eState.Reset;
                        }
                    }
                    break;
                }

                case eState.RecordInputOnRelease:
                {
                    // Example with sequence A, B: releasing A moves the index to 1 and waits in
                    // InProgress. Releasing B moves it to 2, which equals Count, so the combo
                    // completes.
                    currentItemIndex++;
                    if (currentItemIndex>=inputSequence.Count)
                    {
                        ShowComboDebug();
                        // Cleared so a request made before completion does not end the new
                        // activation at once.
                        gameRequestedClear = false;
                        newState = eState.FullInputDetected;
                    }
                    else
                    {
                        newState = eState.InProgress;
                    }
                    break;
                }
                case eState.InProgress:
                {
                    // Checked before the expected input, so holding the right input together with
                    // a breaking one counts as wrong.
                    if (IsWrongInputDetected(input_controller,currentItemIndex))
                    {
                        newState = eState.WrongInputDetected;
                        break;
                    }
                    else if (IsInputDetected(input_controller,currentItemIndex)) 
                    {
                        newState = eState.InputDetected;
                        break;
                    }
                    else if (stateTimer > maximumTimeTwixtInputs)
                    {
                        newState = eState.InputTooSlow;
                    }
                    break;
                }
                case eState.WrongInputDetected:
                {
                    newState = eState.Reset;
                    break;
                }
                case eState.InputTooSlow:
                {
                    newState = eState.Reset;
                    break;
                }
                case eState.FullInputDetected:
                {
                    // Stays readable for remainActivePeriod seconds (0.2 by default) unless the
                    // game asked for a clear.
                    if (gameRequestedClear || stateTimer > remainActivePeriod)
                    { 
                            newState = eState.Reset;
                    }
                    break;
                }
            }

            // Every transition restarts the timer, so all timeouts measure time spent in the
            // current state only.
            if (newState != eState.None)
            {
                state = newState;
                stateTimer = 0.0f;
            } 
            else 
            {
                stateTimer += elapsed;
            }
        } 

        bool IsWrongInputDetected(InputControllerSomerville input_controller, int index)
        {
            for (int i=0;i<allInputsThatBreakCombo.Count;++i)
            {
                // Skips the expected input so that holding it is not treated as a mistake.
                if (inputSequence[index]!=allInputsThatBreakCombo[i])
                {
                    if (input_controller.GetInput(allInputsThatBreakCombo[i],InputControllerSomerville.eTrigger.OnHeld)) {
                        return true;
                    }
                }
            }
            return false;
        }

        bool IsInputDetected(InputControllerSomerville input_controller, int index)
        {        
            if (input_controller.GetInput(inputSequence[index],InputControllerSomerville.eTrigger.OnHeld)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each call overwrites the clear flag, so a later call with false before the next OnUpdate
        /// cancels an earlier clear request. Returns true only during FullInputDetected.
        /// </summary>
        public bool IsActivated(bool clear=false)
        {
            gameRequestedClear = clear;
            return state == eState.FullInputDetected;
        }

        void ShowComboDebug()
        {
            // Builds and posts the combo type and its inputs only when the debug setting is on.
            if (HelperEditorSettings.DebugShowControllerInput) {
                var str = $"Combo {comboInputType.ToString()} : ";
                for (int i=0;i<inputSequence.Count;++i)
                {
                    str += $"{inputSequence[i].ToString()} "; 
                }
                DebugManager.PostMessage(str);
            }
        }
    }
}
