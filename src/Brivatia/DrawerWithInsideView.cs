using UnityEngine;

namespace brivatia
{
    public class DrawerWithInsideView : BaseInteractible
    {
        [SerializeField] private Vector3 drawerMovement = Vector3.forward;
        [SerializeField] private float speed = 1;
        [SerializeField] private AnimationCurve animCurve;
        [SerializeField] private Vector3 insideDrawerMovement = Vector3.down * 5;
        [SerializeField] private Transform drawerHinge;
        [Space]
        [SerializeField] private Transform insideDrawerHinge;
        private Vector3 startPos;
        private Vector3 insideStartPos;
        private float openness;

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            // These spawn positions are the closed pose, and every later offset is added to them,
            // so openness 0 puts both hinges back exactly here.
            startPos = drawerHinge.localPosition;
            insideStartPos = insideDrawerHinge.localPosition;
        }

        protected override void OnGrabUpdate(float deltaTime, Transform johnTransform)
        {
            float horizontalInput, verticalInput;
            bool validInput = GetRightStick(out horizontalInput, out verticalInput);
            float inputValue = GetInputValue(horizontalInput, verticalInput);
            insideDrawerHinge.gameObject.SetActive(true);
            if (validInput) {
                openness += inputValue * speed * Time.deltaTime;
                openness = Mathf.Clamp01(openness);
                AnimateOpenable();
            }
            // The pose blends from 0 to 1 by the curved openness, so a fully open drawer shows
            // pose 1 even on frames with no stick input.
            if (johnDummy) AnimateJohnDummy();
        }

        protected override void OnEndContact(bool stillInZone)
        {
            base.OnEndContact(stillInZone);
            insideDrawerHinge.gameObject.SetActive(false);
        }

        private void AnimateJohnDummy()
        {
            johnDummy.LerpPose(0, 1, animCurve.Evaluate(openness));
        }

        private void AnimateOpenable()
        {
            drawerHinge.localPosition = startPos + drawerMovement * animCurve.Evaluate(openness);
            insideDrawerHinge.localPosition = insideStartPos + insideDrawerMovement * animCurve.Evaluate(openness);
        }

        /// <summary>
        /// Projects the stick onto the object's facing: horizontal input is weighted by forward.x,
        /// and vertical input by forward.z plus forward.y. With forward (0,0,1), pushing up by 1
        /// gives +1 and opens the drawer. With forward (1,0,0), pushing right opens it.
        /// </summary>
        private float GetInputValue(float horizontalInput, float verticalInput)
        {
            float value = 0;
            value += transform.forward.x * horizontalInput;
            value += transform.forward.z * verticalInput;
            value += transform.forward.y * verticalInput;
            return value;
        }
    }
}
