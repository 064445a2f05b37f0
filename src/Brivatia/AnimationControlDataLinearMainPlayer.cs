/*
 * Drives the player's spawned animator instance instead of a referenced one. When an interaction
 * is assigned, the active state follows whether that interaction is in use rather than whether the
 * value is positive.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace brivatia
{
    public class AnimationControlDataLinearMainPlayer : AnimationControlDataLinearPlusInOut
    {
        [Header("Is the player only animated when the interaction is active?")]
        public CharacterItemInteractionBase whenInteractionActive;

        protected override bool ShouldApplyAnimation(float value)
        {
            if (whenInteractionActive)
                return whenInteractionActive.IsInUse;
            
            return base.ShouldApplyAnimation(value);
        }
        
        protected override Animator GetAnimator()
        {
            // This happens only in play mode. In edit mode the field stays null, so the start,
            // exit and float updates are all skipped.
            if (animator == null && Application.isPlaying)
            {
                animator = AppManagerSomerville.Helper_PlayerEntity.SpawnedAnimatorInstance;
            }

            return animator;
        }
    }
}
