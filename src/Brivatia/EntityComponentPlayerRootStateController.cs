/*
 * A generic state machine. On initialise it collects the StateBase components under it,
 * initialises each one with itself, and enters initialState. Each update asks the active state for
 * a successor; a non-null result ends the active state and begins the new one. A short history of
 * entered states feeds the debug text. The character subclass adds a typed view of the active
 * state, a link to the character and the current input state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Entity/StateController")]
    public class StateController:MonoBehaviour
    {
        protected StateBase activeState;
        public    StateBase initialState;

        List<StateBase> allStates = new List<StateBase>();

        public List<StateBase> GetStates() { return allStates; }

        List<StateBase> debugHistory = new List<StateBase>();
        int debugHistoryLength = 4;

        public virtual void OnInitialise()
        {
            allStates.Clear();
            // GetComponentsInChildren also searches this GameObject and skips inactive objects by
            // default, so states on disabled objects are never collected or initialised.
            allStates.AddRange(GetComponentsInChildren<StateBase>());

            foreach (var state in allStates) {
                state.OnInitialise(this);
            }

            OnReset();
        }
        public virtual void OnReset()
        {
            OnBeginNewState(initialState);
        }

        public virtual void OnUpdate(float elapsed)
        {
            if (activeState)
            {
                // A state returns null to stay active. Returning itself ends it and begins it
                // again.
                StateBase nextState = activeState.OnUpdate(elapsed);
                if (nextState)
                {
                    OnBeginNewState(nextState);
                }
            }
        }

        /// <summary>
        /// The current state is ended before the argument is checked. Passing null therefore leaves
        /// no active state, and later updates do nothing until a state is begun. The history is
        /// capped at debugHistoryLength, so a fifth entry drops the oldest.
        /// </summary>
        public void OnBeginNewState(StateBase state)
        {
            OnEndCurrentState();

            if (state)
            {
                debugHistory.Add(state);
                if (debugHistory.Count > debugHistoryLength) {
                    debugHistory.RemoveAt(0);
                }

                state.OnBegin();

                activeState = state;
            }
        }

        void OnEndCurrentState()
        {
            if (activeState)
            {
                activeState.OnEnd();
                activeState = null;
            }
        }

        public virtual bool GetDebug(out string text)
        {
            // Lists the history newest first: the newest entry goes in == markers and older ones
            // in brackets. For example, entries A, B, C give "Code:== C == [B] [A] ". Destroyed
            // states show as "null".
            text = string.Format("Code:");
            for (int i = 0; i < debugHistory.Count; i++) {
                var tryN = debugHistory.Count - 1 - i;
                var label = debugHistory[tryN] ? debugHistory[tryN].name : "null";
                if (i == 0) {
                    text += string.Format("== {0} == ", label);
                }
                else {
                    text += string.Format("[{0}] ", label);
                }
            }

            return true;
        }
    }

    [AddComponentMenu("brivatia/Entity/StateControllerCharacter")]
    public class StateControllerCharacter:StateController
    {
        public StateDrivenCharacterBase stateDrivenCharacter { get; set; }

        /// <summary>
        /// A direct cast, so an active state that isn't a StateCharacterBase throws
        /// InvalidCastException here.
        /// </summary>
        public StateCharacterBase CurrentState {
            get {
                if (!activeState)
                    return null;

                return (StateCharacterBase)activeState;
            }
        }

        public PlayerCharacterInputState currentInputState { get; set; }

        public void SetCharacterInputState(PlayerCharacterInputState input) {
            currentInputState = input;
        }

        public override void OnUpdate(float elapsed)
        {
            base.OnUpdate(elapsed);
        }
    }
}
