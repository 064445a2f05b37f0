/*
 * Acts as an on-screen touch control, either a joystick axis or a button. Start registers pointer
 * callbacks on the EventTrigger. These callbacks set an input state and, for axes, the last
 * pointer position. Update turns that into a vector clamped to -1..1 and moves or shows the
 * visual. Input code then polls GetCurrentJoystickValues and GetIsPressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using brivatia;

namespace brivatia
{
    public class OnScreenControllerDefinition : MonoBehaviour
    {
        /// <summary>
        /// Screen position of the latest drag event. It is kept after release.
        /// </summary>
        private Vector2 lastPosition = Vector2.zero;

        public InputControllerSomerville.eControlType controlType;
        public enum eType
        {
            Axis,
            Button
        }

        public eType type;

        // used for both axis and button - because it can take part in the control paradigm
        private enum eInputState
        {
            None,
            Pressed,
            Dragging
        }
        /// <summary>
        /// A button is Pressed between pointer down and up. An axis registers no pointer-down
        /// handler, so it only reaches Dragging once a drag event arrives.
        /// </summary>
        private eInputState inputState = eInputState.None;

        // used just for button
        private bool lastState = false;

        
        /// <summary>
        /// Must be assigned, because Start adds entries to its trigger list.
        /// </summary>
        public UnityEngine.EventSystems.EventTrigger eventTrigger;

        public bool isActive = false;
        
        public RectTransform joystickArea;
        public Image joystickVisual;

        void Start()
        {
            EventTrigger.Entry eventTriggerEntry = new EventTrigger.Entry();
            eventTriggerEntry.eventID = EventTriggerType.PointerUp;
            eventTriggerEntry.callback.AddListener((data) => { OnPointerUpDelegate((PointerEventData)data); });
            // PointerUp is registered for both types, so either one returns to None on release.
            eventTrigger.triggers.Add(eventTriggerEntry);

            // An axis stays at zero input until the finger actually moves.
            if (type == eType.Axis)
            {
                eventTriggerEntry = new EventTrigger.Entry();
                eventTriggerEntry.eventID = EventTriggerType.Drag;
                eventTriggerEntry.callback.AddListener((data) => { OnDragDelegate((PointerEventData)data); });
                eventTrigger.triggers.Add(eventTriggerEntry);
            }
            else
            {
                eventTriggerEntry = new EventTrigger.Entry();
                eventTriggerEntry.eventID = EventTriggerType.PointerDown;
                eventTriggerEntry.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
                eventTrigger.triggers.Add(eventTriggerEntry);
            }
        }

        public void OnDragDelegate(PointerEventData data)
        {
            inputState = eInputState.Dragging;
            lastPosition = data.position;
        }

        public void OnPointerUpDelegate(PointerEventData data)
        {
            inputState = eInputState.None;
        }

        public void OnPointerDownDelegate(PointerEventData data)
        {
            inputState = eInputState.Pressed;
        }

        Vector2 currentInput = Vector2.zero;
        Vector2 CalcInput()
        {
            float xCenter = joystickArea.position.x;
            float yCenter = joystickArea.position.y;

            // Offset from the area's position divided by half its size. With a width of 200, a
            // pointer 50 units right gives x = 0.5, and 150 units gives 1.5, which is clamped to
            // 1.
            float x = (lastPosition.x - xCenter) / (joystickArea.rect.width * 0.5f);
            float y = (lastPosition.y - yCenter) / (joystickArea.rect.height * 0.5f);

            x = Mathf.Clamp(x, -1f, 1f);
            y = Mathf.Clamp(y, -1f, 1f);

            return new Vector2(x, y);
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;

            // Reset every frame, so a button always reports zero and a released axis reports zero.
            currentInput = Vector2.zero;
            if (type == eType.Axis)
            {
                if (inputState != eInputState.None)
                    currentInput = CalcInput();
            }

            if (joystickVisual)
            {
                if (type == eType.Axis)
                {
                    // We always move the visual
                    joystickVisual.transform.position = joystickArea.position + new Vector3(joystickArea.rect.width * currentInput.x * 0.5f, joystickArea.rect.height * currentInput.y * 0.5f, 0);
                }
                else
                {
                    // The button visual is shown only while it is pressed.
                    bool bShow = inputState == eInputState.Pressed;
                    if (joystickVisual.gameObject.activeSelf != bShow)
                        joystickVisual.gameObject.SetActive(bShow);
                }
            }
        }

        /// <summary>
        /// Returns true while the control is touched. The vector is non-zero only for axes.
        /// </summary>
        public bool GetCurrentJoystickValues(out Vector2 input)
        {
            input = currentInput;
            return inputState != eInputState.None;
        }

        public bool GetIsPressed(InputControllerSomerville.eTrigger trigger)
        {
            // lastState is overwritten on every call, so edges are measured against the previous
            // call rather than the previous frame. For example, two calls in the frame a press
            // starts return true and then false for OnFrameWeWerePressedOnly.
            bool currentState = inputState == eInputState.Pressed;
            bool lastLastState = lastState;
            lastState = currentState;
            switch (trigger)
            {
                case InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly:
                    return (!lastLastState && currentState);
                case InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly:
                    return (!currentState && lastLastState);
                default:
                    return currentState;
            }
        }
    }
}
