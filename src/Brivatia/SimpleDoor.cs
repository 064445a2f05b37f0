/*
 * A standalone door that reads player input itself on each frame. While the player's tracked
 * position is inside the zone, the hinge rotates about world Y in two cases: the grab button is
 * held with the chosen stick, or the door is past 0.2 and the left stick points in the opening
 * direction. Opening past 0.2 disables the blocking collider. When the player leaves the zone, a
 * door left below 0.2 snaps shut and its collider comes back.
 */
using UnityEngine;

namespace brivatia
{
    public class SimpleDoor : SpawnableItem
    {
        [SerializeField] private InputControllerSomerville.eControlType grabInput = InputControllerSomerville.eControlType.ContextActionA;

        [SerializeField] private eStickControl stickControl;
        [SerializeField] private ZoneBase zone;
        [SerializeField] private Transform doorHinge;
        [SerializeField] private Collider myCollider;
        [SerializeField] private AnimationCurve animCurve;

        [SerializeField] private float openRotationAngle = 90;
        [SerializeField] private float speed = 1;

        [SerializeField] private bool inverseRotation;
        [SerializeField] private bool startOpen;
        [SerializeField] private float closedRotationAngle;

        private bool isInside;
        private float openness;
        private enum eStickControl
        {
            LeftStick,
            RightStick,
            Any
        }

        public override void OnSpawned(bool hidden)
        {
            base.OnSpawned(hidden);
            // A door that starts open is placed at openRotationAngle directly, without the curve,
            // and loses its collider.
            if (startOpen)
            {
                openness = 1;
                doorHinge.eulerAngles = Vector3.up * openRotationAngle;
                myCollider.enabled = false;
            }
        }
        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().PositionTracker;
                if (zone.IsInside(johnTransform.position))
                {
                    bool grabInputPressed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(grabInput, InputControllerSomerville.eTrigger.OnHeld);
                    isInside = true;
                    float horizontalInput = 0;
                    float verticalInput = 0;
                    // sign picks which horizontal direction opens the door: left input by default,
                    // right input with inverseRotation.
                    float sign = inverseRotation ? 1 : -1;
                    // Because && binds tighter than ||, either the grab is held and the chosen
                    // stick reads, or the door is past 0.2 and the left stick points in the
                    // opening direction. Mathf.Sign returns 1 for 0, so by default a resting stick
                    // fails the second test.
                    if (grabInputPressed && GetStick(stickControl, out horizontalInput, out verticalInput) || openness > 0.2f && GetLeftStick(out horizontalInput, out verticalInput) && Mathf.Sign(horizontalInput) == sign)
                    {
                        // Example: with the default sign -1, horizontal input -0.5, speed 1 and a
                        // 0.02 s frame add 0.01 to openness; input the other way closes the door.
                        openness += sign * horizontalInput * speed * Time.deltaTime;
                        openness = Mathf.Clamp01(openness);
                        doorHinge.eulerAngles = Vector3.up * animCurve.Evaluate(openness) * openRotationAngle;
                        if (openness > 0.2f)
                        {
                            myCollider.enabled = false;
                        }
                    }
                }
                else if (isInside)
                {
                    // isInside makes the collider check run only once, on the frame the player
                    // leaves.
                    isInside = false;
                    UpdateCollider();
                }
            }
        }

        private void UpdateCollider()
        {
            // Below 0.2 the door is reset to closedRotationAngle rather than the curve's closed
            // angle, and openness to 0; above 0.2 the door stays open.
            if (openness < 0.2f)
            {
                openness = 0;
                myCollider.enabled = true;
                doorHinge.eulerAngles = Vector3.up * closedRotationAngle;
            }
        }

        private bool GetStick(eStickControl stick, out float horizontalInput, out float verticalInput)
        {
            if (stick == eStickControl.LeftStick)
            {
                return GetLeftStick(out horizontalInput, out verticalInput);
            }
            else if (stick == eStickControl.RightStick)
            {
                return GetRightStick(out horizontalInput, out verticalInput);
            }
            else if (stick == eStickControl.Any)
            {
                // Any sums the axes of both sticks and reports input when either stick reads.
                bool r = GetRightStick(out float rh, out float rv);
                bool l = GetLeftStick(out horizontalInput, out verticalInput);
                horizontalInput += rh;
                verticalInput += rv;
                return r || l;
            }

            // Reached only for an eStickControl value outside the three handled ones.
            DebugManager.PostError("I don't know what stick you're using mate", false);
            horizontalInput = 0;
            verticalInput = 0;
            return false;
        }

        private bool GetLeftStick(out float horizontalInput, out float verticalInput)
        {
            bool readX = false;
            // Reports input when either axis reads; both axis values come back through the out
            // parameters.
            readX |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out horizontalInput, InputControllerSomerville.eTrigger.OnHeld);
            readX |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out verticalInput, InputControllerSomerville.eTrigger.OnHeld);
            return readX;
        }

        private bool GetRightStick(out float horizontalInput, out float verticalInput)
        {
            bool readX = false;
            // Works like GetLeftStick but reads the secondary axes.
            readX |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out horizontalInput, InputControllerSomerville.eTrigger.OnHeld);
            readX |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out verticalInput, InputControllerSomerville.eTrigger.OnHeld);
            return readX;
        }
    }
}
