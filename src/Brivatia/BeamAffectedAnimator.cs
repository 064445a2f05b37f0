/*
 * Feeds the base class's per-frame beam factor into the Animator float "BeamEffected" whenever an
 * Animator is assigned.
 */
using UnityEngine;


namespace Brivatia
{
    public class BeamAffectedAnimator : BeamAffectedObject
    {
        public Animator animator;
        
        protected override void Update()
        {
            base.Update();
            
            if (animator)
                animator.SetFloat("BeamEffected", beamEffectFactor);
        }
    }
}
