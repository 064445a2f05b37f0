/*
 * Shared grab logic for openable props: while grabbed, the right stick is projected onto a chosen
 * local axis and turned into an openness value clamped to 0 to 1. Each push must be held for
 * heaviness seconds before openness moves, and releasing the stick restarts that wait. Subclasses
 * supply AnimateOpenable to apply openness to their transforms and may override AnimateJohnDummy,
 * whose default poses the dummy from the curved openness.
 */
using UnityEngine;

namespace brivatia
{
    public abstract class OpenableBase : BaseInteractible
    {
        [Header("Openable")]
        [SerializeField] private InputDirection openDirection;
        [SerializeField] protected AnimationCurve animCurve;
        [SerializeField] protected float heaviness;
        [SerializeField] private bool requireCrouching = false;
        [SerializeField][ConditionalHide("requireCrouching")] protected Transform crouchLockedPose;
        [SerializeField] protected float speed = 1;

        protected float openness;
        protected float loading;

        protected abstract void AnimateOpenable();

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            bool stickInput = GetRightStick(out float horizontalInput, out float verticalInput);
            float inputValue = GetInputValue(horizontalInput, verticalInput);
            // When crouching is required and the player is not crouching, the dummy is held at
            // crouchLockedPose and neither loading nor openness changes this frame.
            if (requireCrouching && !IsCrouching())
            {
                if(johnDummy)
                {
                    johnDummy.SetPose(crouchLockedPose);
                }
                return;
            }
            if (stickInput)
            {
                // Example: with heaviness 0.5 at 60 frames per second, about 30 frames of held
                // input pass before openness starts to move.
                if (loading < heaviness)
                {
                    loading += Time.deltaTime;
                }
                else
                {
                    // inputValue can be negative, so pushing against openDirection closes the
                    // prop; with speed 1, input 0.5 and a 0.02 s frame, openness rises by 0.01.
                    openness += inputValue * speed * Time.deltaTime;
                    openness = Mathf.Clamp01(openness);
                }
                AnimateOpenable();
            }
            else
            {
                loading = 0;
            }
            if(johnDummy)
            {
                AnimateJohnDummy();
            }
        }

        protected virtual void AnimateJohnDummy()
        {
            johnDummy.LerpPose(0, 1, animCurve.Evaluate(openness));
        }

        private bool IsCrouching()
        {
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out float input, InputControllerSomerville.eTrigger.OnHeld);
            // Crouching means the move stick's vertical axis is held below -0.3.
            return input < -0.3f;
        }

        private float GetInputValue(float horizontalInput, float verticalInput)
        {
            Vector3 forward;
            switch(openDirection)
            {
                case InputDirection.OpenForward:
                    forward = transform.forward;
                    break;
                case InputDirection.OpenBackward:
                    forward = -transform.forward;
                    break;
                case InputDirection.OpenRight:
                    forward = transform.right;
                    break;
                case InputDirection.OpenLeft:
                    forward = -transform.right;
                    break;
                case InputDirection.OpenUp:
                    forward = transform.up;
                    break;
                case InputDirection.OpenDown:
                    forward = -transform.up;
                    break;
                default:
                    forward = Vector3.zero;
                    break;
            }
            // The world-space x of the chosen axis weighs the horizontal input, while both z and y
            // weigh the vertical input; an axis of (0, 0, 1) uses only the vertical input and one
            // of (1, 0, 0) only the horizontal.
            return forward.x * horizontalInput + forward.z * verticalInput + forward.y * verticalInput;
        }

        private enum InputDirection
        {
            OpenForward,
            OpenBackward,
            OpenRight,
            OpenLeft,
            OpenUp,
            OpenDown
        }
    }
}
