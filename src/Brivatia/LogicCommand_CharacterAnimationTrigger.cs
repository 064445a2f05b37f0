/*
 * Plays a chosen clip on a character's Animator by putting it into a placeholder slot of an
 * override controller and cross-fading to the state that uses that slot. It reports completion
 * once the fade time has passed. DoneExecuting is polled repeatedly and switches on action. Each
 * branch first caches the Animator through SetupAnimator, which resolves m_Character or otherwise
 * falls back to the player character's animator. Stop halts playback, and WaitForFinish polls
 * until the current state on layer 0 has reached the end of its normalized time.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_CharacterAnimationTrigger : LogicCommand_Action
    {
        public enum Action
        {
            Start,
            Stop,
            WaitForFinish
        }

        public Object m_Character;
        public AnimationClip m_Clip;

        /// <summary>
        /// Serves both as the cross-fade length and as how long Start waits before it reports done.
        /// </summary>
        private float m_TransitionDuration = 0.25f;
        
        private Animator m_Animator;
        private AnimatorOverrideController m_AnimatorOverrideController;
        /// <summary>
        /// Zero means no transition is running, and Start treats it as the marker for its first
        /// call.
        /// </summary>
        private float m_TransitionStartTime;
        public Action action;

        public override bool DoneExecuting()
        {
            switch (action)
            {
                case Action.Start:
                    // On the first poll the clip is set up and the fade is triggered. For example,
                    // if Time.time is 10.0 it is stored here, and the command reports done on the
                    // first poll after 10.25.
                    if (m_TransitionStartTime == 0f)
                    {
                        SetupAnimator();
                        SetupAnim();
                        PlayAnim();
                        m_TransitionStartTime = Time.time;
                        return false;
                    }

                    if (Time.time > m_TransitionStartTime + m_TransitionDuration)
                    {
                        // Put back to the zero marker so that a later run of the same command
                        // starts the clip again.
                        m_TransitionStartTime = 0f;
                        return true;
                    }

                    return false;
                case Action.Stop:
                    SetupAnimator();
                    StopAnim();
                    return true;
                case Action.WaitForFinish:
                    SetupAnimator();
                    if (m_Animator == null)
                    {
                        return true;
                    }
                    // normalizedTime counts completed loops, so a value of 1 or more means the
                    // current state has played through at least once.
                    return m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1;
            }

            return true;
        }

        private void SetupAnimator()
        {
            // The animator is cached after the first lookup. If m_Character is set but cannot be
            // resolved, this branch is still the one taken, so the player fallback is not tried
            // and the animator stays null.
            if (m_Animator == null && m_Character != null)
            {
                Transform resolvedGameObject =
                    ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(m_Character);
                if (resolvedGameObject != null)
                {
                    m_Animator = resolvedGameObject.GetComponentInChildren<Animator>();
                    if (m_Animator == null)
                    {
                        m_Animator = resolvedGameObject.GetComponent<Animator>();
                    }
                }
            }
            else if (m_Animator == null && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase)
            {
                m_Animator = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.animator;
            }
        }

        private void SetupAnim()
        {
            if (m_Animator != null)
            {
                // An existing override controller is reused. Otherwise the current controller is
                // wrapped, and the wrapper is installed so that clip overrides can be applied.
                m_AnimatorOverrideController = m_Animator.runtimeAnimatorController as AnimatorOverrideController;
                if (m_AnimatorOverrideController == null)
                {
                    m_AnimatorOverrideController = new AnimatorOverrideController(m_Animator.runtimeAnimatorController);
                    m_Animator.runtimeAnimatorController = m_AnimatorOverrideController;
                }

                // Whatever clip the placeholder slot holds is replaced, so each override
                // controller has only one bespoke clip active at a time.
                m_AnimatorOverrideController["Bespoke_Anim_Placeholder"] =
                   m_Clip;
            }
        }

        private void PlayAnim()
        {
            if (m_Animator != null)
            {
                m_Animator.CrossFadeInFixedTime("BespokeAnim", m_TransitionDuration, 0);
            }
        }

        private void StopAnim()
        {
            if (m_Animator != null)
            {
                m_Animator.StopPlayback();
            }
        }
    }
}
