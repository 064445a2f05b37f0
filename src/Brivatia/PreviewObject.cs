/*
 * Sets up a preview model's Animator: Start assigns animatorController to the Animator on the same
 * object, and SetSpeed steps a float parameter.
 */
using UnityEngine;

namespace brivatia
{
    public class PreviewObject : MonoBehaviour
    {
        //
        // Params
        //
        public RuntimeAnimatorController animatorController;

        public float focusY = 2f;
        public float focusZ = 5f;
        public float animSpeed;

        public bool hasSpeedParameter = true;
        public string speedParameter = "Speed";


        //
        // State
        //
        Animator animator;


        void Start()
        {
            animator = GetComponent<Animator>();
            SetAnimation();
        }

        public void OnUpdate(float elapsed)
        {
        }

        void SetAnimation()
        {
            if (!animator)
                return;

            animator.runtimeAnimatorController = animatorController;
        }

        public void SetSpeed(float speed)
        {
            // Does nothing without an Animator or when hasSpeedParameter is off.
            if (animator && hasSpeedParameter)
            {
                // Speed accumulates and wraps to 0 once above 1, so steps of 0.5 from 0 cycle 0.5,
                // 1, 0.
                animSpeed += speed;
                if (animSpeed > 1f)
                {
                    animSpeed = 0f;
                }
                animator.SetFloat(speedParameter, animSpeed);
            }
        }
    }
}
