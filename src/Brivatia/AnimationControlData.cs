/*
 * Forwards a control value to an Animator that is found lazily from a reference, and reacts only
 * when the value or the active flag changes. OnUpdate compares both against their stored previous
 * values and then calls OnActiveOrValueUpdated. Subclasses override that method and call the base
 * first, so the animator field is resolved before they read it. The base ShouldApplyAnimation
 * returns false, so at this level only value changes cause an update.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace brivatia
{
    public class AnimationControlData : MonoBehaviour
    {
        [Header("Where can we find the animator to control")]
        public Object animatorLocation;

        protected Animator animator;

        protected float lastValue;
        protected bool lastActive;

        protected virtual bool ShouldApplyAnimation(float value)
        {
            return false;
        }

        public virtual void OnUpdate(float elapsed, float value)
        {
            bool updateAnimation = ShouldApplyAnimation(value);
            // Either change alone triggers one callback. The stored values are refreshed only
            // after the callback has run.
            if (value != lastValue || updateAnimation != lastActive)
            {
                this.OnActiveOrValueUpdated(value);
                lastValue = value;
                lastActive = updateAnimation;
            }
        }

        protected virtual Animator GetAnimator()
        {
            if (animator == null)
            {
                // The result is cached in the field. While it stays null, resolution is tried
                // again on every call.
                animator = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Animator>(animatorLocation, false);
            }

            return animator;
        }

        protected virtual void OnActiveOrValueUpdated(float value)
        {
            // The return value is discarded because the call exists to fill the cached field,
            // which subclasses read directly.
            GetAnimator();
        }
    }
}
