/*
 * Works in edit mode as well as play mode. Each frame it pushes a 0–1 master value into an
 * animator float parameter and, when an animation name is set, scrubs that state directly.
 * OnReceive sets the value that the next Update applies.
 */
using brivatia;
using UnityEngine;
using UnityEngine.Serialization;

namespace brivatia
{
    [ExecuteInEditMode]
    public class AnimationControllerEntity : AnimationControllerBase
    {
        [Header("Master control of where we are in this animation")]
        [Range(0, 1)]
        public float masterInput = 0;

        [Header("Float value controlling animation state")]
        public string inputVariable = "master_input";

        public Animator animator;

        public string animationName = "";

        public int animationLayer = 0;

        private void Update()
        {
            // Nothing is written without an animator and a parameter name, even when animationName
            // is set.
            if (animator == null || string.IsNullOrEmpty(inputVariable))
                return;

            animator.SetFloat(inputVariable, masterInput);

            if (!string.IsNullOrEmpty(animationName))
            {
                // we want to control it manually
                animator.speed = 0;
                // The 0–1 input is used directly as normalized time, so 0.5 poses the named state
                // at its midpoint.
                float animTime = masterInput;
                animator.Play(animationName, animationLayer, animTime);
                // Forces an evaluation now, so the pose chosen by Play is applied even though
                // speed is zero.
                animator.Update(Time.deltaTime);
            }
        }

        public virtual bool OnReceive(float data)
        {
            masterInput = data;
            return true;
        }
    }
}
