/*
 * Plays one override clip on a character's Animator when trigger is set. On the next Update it
 * finds the Animator from the tagged entity, or from the player character if there is no tag. It
 * then makes sure the controller is an AnimatorOverrideController and puts the clip into the
 * placeholder slot. The Update after that cross-fades to the BespokeAnim state, so setup and
 * playback happen on separate frames through the play flag.
 */
using UnityEngine;

namespace brivatia
{
    public class PlayAnimation : MonoBehaviour
    {
        [HideInInspector] public AssetTagID characterTagID;

        public UnityEngine.AnimationClip overrideClip;

        public bool trigger;

        protected UnityEngine.Animator animator;
        protected AnimatorOverrideController animatorOverrideController;

        private bool forceExit;

        private int currentStateName;

        private bool play;

        private void Update()
        {
            if (trigger == true)
            {
                SetupAnim();
            }
            else
            {
                if (play == true)
                {
                    PlayAnim();
                }
                else if (forceExit == true)
                {
                    if (animator != null)
                    {
                        animator.CrossFadeInFixedTime("Core", 0.25f, 0, 0f);
                    }

                    forceExit = false;
                }
            }
        }

        private void SetupAnim()
        {
            if (characterTagID != null)
            {
                EntityBase controller = AppManagerSomerville.Helper_FindEntity(characterTagID);

                if (controller != null)
                {
                    animator = controller.GetComponentInChildren<UnityEngine.Animator>();
                }
            }
            else if (AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null)
            {
                animator = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.animator;
            }

            if (animator != null)
            {
                animatorOverrideController = animator.runtimeAnimatorController as AnimatorOverrideController;

                // The existing controller is wrapped only once; on later triggers the cast
                // succeeds, so the same override controller is reused.
                if (animatorOverrideController == null)
                {
                    animatorOverrideController = new AnimatorOverrideController(animator.runtimeAnimatorController);
                    animator.runtimeAnimatorController = animatorOverrideController;
                }

                // The clip is swapped into the slot keyed by the placeholder clip name, which
                // BespokeAnim is expected to play.
                animatorOverrideController["Bespoke_Anim_Placeholder"] = overrideClip;

                play = true;
            }

            // Cleared even when no Animator was found, so a failed lookup is not retried until
            // trigger is set again.
            trigger = false;
        }

        private void PlayAnim()
        {
            if (animator != null)
            {
                // Cross-fades over 0.25 s of fixed time on layer 0, starting the target state from
                // its beginning.
                animator.CrossFadeInFixedTime($"BespokeAnim", 0.25f, 0, 0f);
            }

            play = false;
        }
    }
};
