/*
 * Applies Wwise mix states in step with game progression. progressionMixStates is an ordered list
 * in which each entry pairs a reload point with a state. Once AppManagerSomerville reports that
 * the game and main player are ready, initialisation applies the latest already-passed entry and
 * makes the first unpassed entry pending. Update then waits for the pending point, sets its state,
 * moves to the next entry, and disables the component when no entries remain.
 */
using System;
using System.Collections.Generic;
using AK.Wwise;

namespace brivatia
{
    public class AudioProgressionStateSetter : UnityEngine.MonoBehaviour
    {
        public List<ProgressionMixState> progressionMixStates;

        private ProgressionMixState pendingMixState;

        private bool isInitialised;

        private void InitialiseMixStates()
        {
            // The scan stops at the first unpassed entry, so for [A passed, B passed, C not
            // passed] it sets B and makes C pending.
            ProgressionMixState lastValidPendingMixState = null;

            for (int i = 0; i < progressionMixStates.Count; i++)
            {
                var mixState = progressionMixStates[i];

                if (mixState.IsPastReloadPoint())
                {
                    lastValidPendingMixState = mixState;
                    continue;
                }

                pendingMixState = mixState;
                break;
            }

            // Only the last passed entry is applied, because earlier entries would be overwritten
            // by it anyway; if none has passed, nothing is set.
            if (lastValidPendingMixState != null)
            {
                lastValidPendingMixState.SetState();
            }

            isInitialised = true;
        }

        private void OnEnable()
        {
            // If the game is not ready yet, Update performs the initialisation once it is.
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                InitialiseMixStates();
            }
        }

        private void IncrementPendingMixState()
        {
            // IndexOf finds the first matching entry, and the result is one past it; stepping past
            // the end leaves no pending state.
            int nextIndex = progressionMixStates.IndexOf(pendingMixState) + 1;

            if (nextIndex < progressionMixStates.Count)
            {
                pendingMixState = progressionMixStates[nextIndex];
            }

            else
            {
                pendingMixState = null;
            }
        }

        private void Update()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            if (!isInitialised)
            {
                InitialiseMixStates();
            }

            // A null pending state means every entry has been handled, or all had passed at
            // initialisation, so Update stops running.
            if (pendingMixState == null)
            {
                enabled = false;
                return;
            }

            // At most one entry is handled per frame, so several points passed together apply over
            // consecutive frames.
            if (pendingMixState.IsPastReloadPoint())
            {
                pendingMixState.SetState();
                IncrementPendingMixState();
            }
        }

        [Serializable]
        public class ProgressionMixState
        {
            public GameProgressionReloadPoint reloadPoint;

            public State stateToSet;

            public bool IsPastReloadPoint()
            {
                // An entry with no reload point counts as passed straight away.
                return reloadPoint == null || AppManagerSomerville.singleton.IsPastReloadPoint(reloadPoint);
            }

            public void SetState()
            {
                if (UnityWwiseDebug.logLevel >= UnityWwiseDebug.DebugLogLevel.Verbose)
                {
                    UnityWwiseDebug.Log("Setting Audio Mix State " + stateToSet.Name + " after reaching reload point " + (reloadPoint != null ? reloadPoint.developerName : "none"));
                }

                stateToSet.SetValue();
            }
        }
    }
}
