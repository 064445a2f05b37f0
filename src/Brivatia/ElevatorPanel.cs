/*
 * Drives the in-cabin floor panel. A mask window scales in and out, the right stick walks a hand
 * pivot between the button renderers, and a press picks a floor and sends the elevator there. The
 * panel has no Update of its own, so its owner must call OnUpdate every frame, along with Open and
 * Close. When the window has fully shrunk while closed, the panel disables its own object.
 */
using UnityEngine;

namespace brivatia
{
    public class ElevatorPanel : MonoBehaviour
    {
        [SerializeField] private RegularElevator elevator;
        [SerializeField] private Transform maskWindow;
        [SerializeField] private Transform johnHandPivot;
        [SerializeField] private Renderer[] buttons;
        [SerializeField] private Vector3 pressingOffset = Vector3.forward * -0.3f;

        [Space]
        [SerializeField] private float openingSpeed = 2;
        [SerializeField] private float maxArmSpeed = 3;
        [SerializeField] private float minArmSpeed = 1;
        [SerializeField] private AnimationCurve animCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [Space]
        [SerializeField] private Material buttonOff;
        [SerializeField] private Material buttonOn;
        private Vector3 maskScale = Vector3.one;
        private bool isOpened;
        /// <summary>
        /// Index of the button the hand is aiming at. currentFloor is the one shown lit.
        /// </summary>
        private int selectedFloor;
        private int currentFloor;
        private float visibility;
        private bool armHasReachedSelectedButton;
        private bool pressingButton;

        public void OnUpdate()
        {
            SetOpenness();
            if (!isOpened) return;
            float horizontal, vertical;
            if (GetRightStick(out horizontal, out vertical)) {
                // The arm must reach the button first, so one stick push moves the selection one
                // floor per arm trip rather than one per frame.
                if (Mathf.Abs(vertical) > 0.7f && armHasReachedSelectedButton) {
                    selectedFloor += (int)Mathf.Sign(vertical);
                    selectedFloor = Mathf.Clamp(selectedFloor, 0, buttons.Length - 1);
                    armHasReachedSelectedButton = false;
                }
                // A press is either the context button on the frame it goes down or a firm push to
                // the right.
                pressingButton = armHasReachedSelectedButton && (GrabButtonDown() || horizontal > 0.7f);
                if (selectedFloor != currentFloor && pressingButton) {
                    SetCurrentFloor(selectedFloor);
                    elevator.GoToFloor(selectedFloor);
                }
            }
            else pressingButton = false;
            // vertical is assigned even when the stick is idle, because GetRightStick reads both
            // axes before its final test.
            UpdateArmPosition(Mathf.Abs(vertical));
        }

        public void SetCurrentFloor(int newFloor)
        {
            currentFloor = newFloor;
            for (int i = 0; i < buttons.Length; i++) {
                if (i == newFloor) buttons[i].material = buttonOn;
                else buttons[i].material = buttonOff;
            }
        }

        public void Open() => isOpened = true;
        public void Close() => isOpened = false;
        /// <summary>
        /// At openingSpeed 2, the window takes about half a second to grow or shrink. When
        /// visibility reaches 0 while closed, the object is disabled, and the elevator reads that
        /// to decide whether to keep calling OnUpdate.
        /// </summary>
        private void SetOpenness()
        {
            if (isOpened && visibility < 1) {
                visibility += Time.deltaTime * openingSpeed;
                UpdateMaskWindow();
                return;
            }
            else if (!isOpened && visibility > 0) {
                visibility -= Time.deltaTime * openingSpeed;
                UpdateMaskWindow();
                if (visibility <= 0) gameObject.SetActive(false);
                return;
            }
        }

        /// <summary>
        /// Only x and z are scaled, so the window opens in width and depth while y stays at 1.
        /// </summary>
        private void UpdateMaskWindow()
        {
            maskScale.x = animCurve.Evaluate(visibility);
            maskScale.z = animCurve.Evaluate(visibility);
            maskWindow.localScale = maskScale;
        }

        private void UpdateArmPosition(float inputValue)
        {
            // Hand speed grows with stick tilt: with the defaults, full tilt gives 3*1+1 = 4 units
            // per second and no tilt gives 1. Once the hand sits on the button, or a press is
            // under way, the arm counts as arrived. A press then pushes the hand toward the button
            // plus pressingOffset.
            if (!pressingButton && johnHandPivot.localPosition != buttons[selectedFloor].transform.localPosition) {
                johnHandPivot.localPosition = Vector3.MoveTowards(johnHandPivot.localPosition, buttons[selectedFloor].transform.localPosition, Time.deltaTime * (maxArmSpeed * inputValue + minArmSpeed));
                return;
            }
            armHasReachedSelectedButton = true;
            if (pressingButton) johnHandPivot.localPosition = Vector3.MoveTowards(johnHandPivot.localPosition, buttons[selectedFloor].transform.localPosition + pressingOffset, Time.deltaTime * maxArmSpeed);
        }

        #region read inputs
        private bool GrabButtonDown()
        {
            return AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB,
                InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        }
        /// <summary>
        /// The non-short-circuit | runs both reads, so both out values are always written. Because
        /// &amp;&amp; binds looser than |, the result is true only if either read reports input and
        /// the summed absolute axes exceed 0.01.
        /// </summary>
        private bool GetRightStick(out float horizontalInput, out float verticalInput)
        {
            bool validInput = false;
            return validInput 
                | AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal,
                    out horizontalInput, InputControllerSomerville.eTrigger.OnHeld)
                | AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical,
                    out verticalInput, InputControllerSomerville.eTrigger.OnHeld)
                && Mathf.Abs(horizontalInput) + Mathf.Abs(verticalInput) > 0.01f;
        }
        #endregion
    }
}
