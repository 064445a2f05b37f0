/*
 * Starts and stops the shared static DefibSystem by setting its state and giving it a character's
 * Animator. START waits until an Animator is found, then starts the system and finishes.
 * START_WAITFORFINISH also waits for the system to return to NONE before it finishes. STOP sets
 * NONE at once. The Animator is found through m_OptionalCharacter, or through the player
 * character's animator when that field is unset.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_DefibModeTrigger : LogicCommand_Action
    {
        public enum Action
        {
            START,
            START_WAITFORFINISH,
            STOP,
        };

        public Action action;

        [Header("Default/Unspecified is John")] public Object m_OptionalCharacter;

        private Animator m_Animator;

        /// <summary>
        /// Set once this command has started the system, so the next NONE it sees is taken as the
        /// run having ended, not as a chance to start again.
        /// </summary>
        private bool m_StartedSystem;

        public override bool DoneExecuting()
        {
            switch (action)
            {
                case Action.START:
                    SetupAnimator();
                    if (m_Animator != null)
                    {
                        DefibSystem.s_State = DefibSystem.DEFIB_SYSTEM_STATE.START;
                        DefibSystem.Animator = m_Animator;
                        return true;
                    }

                    return false;
                case Action.START_WAITFORFINISH:
                {
                    if (m_Animator == null)
                    {
                        SetupAnimator();
                    }

                    // While another run holds the system in a state other than NONE, this command
                    // waits before starting its own. A later poll that sees NONE, whether still or
                    // again, finishes and clears the flag so the command can be reused.
                    if (m_Animator != null && DefibSystem.s_State == DefibSystem.DEFIB_SYSTEM_STATE.NONE)
                    {
                        if (m_StartedSystem == false)
                        {
                            DefibSystem.s_State = DefibSystem.DEFIB_SYSTEM_STATE.START;
                            DefibSystem.Animator = m_Animator;
                            m_StartedSystem = true;
                        }
                        else
                        {
                            m_StartedSystem = false;
                            return true;
                        }
                    }

                    return false;
                }
                case Action.STOP:
                    DefibSystem.s_State = DefibSystem.DEFIB_SYSTEM_STATE.NONE;
                    return true;
            }

            return true;
        }

        private void SetupAnimator()
        {
            // If m_OptionalCharacter is set but cannot be resolved, the player fallback is not
            // used, and the call ends with no Animator.
            if ((m_Animator == null) && (m_OptionalCharacter != null))
            {
                Transform resolvedGameObject =
                    ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(
                        m_OptionalCharacter);
                if (resolvedGameObject)
                {
                    m_Animator = resolvedGameObject.GetComponentInChildren<Animator>();
                    if (m_Animator == null)
                    {
                        m_Animator = resolvedGameObject.GetComponent<Animator>();
                    }
                }
            }
            else if ((m_Animator == null) && (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase))
            {
                m_Animator = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.animator;
            }
        }
    }
}
