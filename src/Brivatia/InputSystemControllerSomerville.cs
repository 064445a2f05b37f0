/*
 * Reads the current gamepad through Unity's Input System, mapping each eControlType straight to a
 * stick axis, trigger or button instead of using the AvailableControls table. Sticks report raw
 * values. Buttons and triggers test the requested eTrigger against the control's own pressed,
 * pressed-this-frame and released-this-frame state, so the base class's stored history does not
 * decide these results. Because GetInput is overridden, the base TestDigitalInput questions read
 * their answers from here too.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace brivatia
{
    public class InputSystemControllerSomerville : InputControllerSomerville
    {
        /// <summary>
        /// Ignores the id and accepts any value, including null, whenever a gamepad is current.
        /// </summary>
        public override bool IsCompatibleWithController(string controllerId)
        {
            return Gamepad.current != null;
        }

        /// <summary>
        /// The pressed state decides the result, while the value is the trigger's current pull.
        /// OnNotActive can therefore be true with a small non-zero value.
        /// </summary>
        private bool GetAnalogValueWithTriggerType(ButtonControl buttonControl, eTrigger triggerType, out float value)
        {
            bool result = GetDigitalValueWithTriggerType(buttonControl, triggerType);
            value = buttonControl.ReadValue();
            return result;
        }

        /// <summary>
        /// OnComboPerformed and any other trigger give false.
        /// </summary>
        private bool GetDigitalValueWithTriggerType(ButtonControl buttonControl, eTrigger triggerType)
        {
            switch (triggerType)
            {
                case eTrigger.OnHeld:
                    return buttonControl.isPressed;
                case eTrigger.OnNotActive:
                    return !buttonControl.isPressed;
                case eTrigger.OnFrameWeWerePressedOnly:
                    return buttonControl.wasPressedThisFrame;
                case eTrigger.OnFrameWeWereReleasedOnly:
                    return buttonControl.wasReleasedThisFrame;

            }

            return false;
        }

        /// <summary>
        /// The value mirrors the result rather than the button, so a true OnNotActive also yields
        /// 1.
        /// </summary>
        private bool GetDigitalValueWithTriggerType(ButtonControl buttonControl, eTrigger triggerType, out float value)
        {
            bool result = GetDigitalValueWithTriggerType(buttonControl, triggerType);
            value = result ? 1 : 0;
            return result;
        }

        public override bool GetInput(eControlType type, out float value, eTrigger trigger = eTrigger.OnHeld)
        {
            return GetNewPadInput(type, out value, trigger);
        }

        /// <summary>
        /// With no current gamepad, or for a control type not listed, this returns false with value
        /// 0.
        /// </summary>
        protected bool GetNewPadInput(eControlType type, out float value, eTrigger trigger = eTrigger.OnHeld)
        {
            var gamepad = Gamepad.current;
            value = 0;
            if (gamepad != null)
            {
                switch (type)
                {
                    // Stick axes return true whatever the trigger, with the raw value and no dead
                    // zone. The base AnyPrimaryMovement check therefore counts any non-zero stick
                    // reading.
                    case eControlType.MoveHorizontal:
                        value = gamepad.leftStick.ReadValue().x;
                        return true;

                    case eControlType.MoveVertical:
                        value = gamepad.leftStick.ReadValue().y;
                        return true;

                    // Keeps only the left half: x = -0.4 stays -0.4, and x = 0.3 becomes 0.
                    case eControlType.MoveLeft:
                        value = Mathf.Clamp(gamepad.leftStick.ReadValue().x, -1, 0);
                        return true;

                    case eControlType.MoveRight:
                        value = Mathf.Clamp01(gamepad.leftStick.ReadValue().x);
                        return true;

                    case eControlType.MoveUp:
                        // Up keeps the positive y range and down the negative one, as left and
                        // right do with x.
                        value = Mathf.Clamp(gamepad.leftStick.ReadValue().y, 0, 1);
                        return true;

                    case eControlType.MoveDown:
                        value = Mathf.Clamp(gamepad.leftStick.ReadValue().y, -1, 0);
                        return true;

                    case eControlType.SecondaryHorizontal:
                        value = gamepad.rightStick.ReadValue().x;
                        return true;

                    case eControlType.SecondaryVertical:
                        value = gamepad.rightStick.ReadValue().y;
                        return true;

                    case eControlType.ContextActionPrimaryCharge:
                        return GetAnalogValueWithTriggerType(gamepad.leftTrigger, trigger, out value);

                    case eControlType.ContextActionSecondaryCharge:
                        return GetAnalogValueWithTriggerType(gamepad.rightTrigger, trigger, out value);

                    case eControlType.ContextActionA:
                        return GetDigitalValueWithTriggerType(gamepad.buttonWest, trigger, out value);

                    case eControlType.ContextActionB:
                        return GetDigitalValueWithTriggerType(gamepad.buttonSouth, trigger, out value);

                    // buttonSouth also drives ContextActionB and DebugGameActionA, so one press
                    // satisfies all three.
                    case eControlType.MenuSelect:
                        return GetDigitalValueWithTriggerType(gamepad.buttonSouth, trigger, out value);

                    case eControlType.MenuCancel:
                        return GetDigitalValueWithTriggerType(gamepad.buttonEast, trigger, out value);

                    case eControlType.MenuMoveLeft:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.left, trigger, out value);

                    case eControlType.MenuMoveRight:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.right, trigger, out value);

                    case eControlType.MenuMoveUp:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.up, trigger, out value);

                    case eControlType.MenuMoveDown:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.down, trigger, out value);

                    case eControlType.PauseGame:
                        return GetDigitalValueWithTriggerType(gamepad.startButton, trigger, out value);

                    // This overload does not write the value, so it stays 0 from the start of the
                    // method even when the result is true.
                    case eControlType.DebugMenuToggleOnOffHold:
                        return GetDigitalValueWithTriggerType(gamepad.selectButton, trigger);

                    case eControlType.DebugHotKeyToggle:
                        return GetDigitalValueWithTriggerType(gamepad.selectButton, trigger);

                    // dpad.up also drives MenuMoveUp and DebugMenuUp, so these controls fire
                    // together.
                    case eControlType.DebugHotKeyIncrease:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.up, trigger);

                    case eControlType.DebugHotKeyDecrease:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.down, trigger);

                    case eControlType.DebugGameActionA:
                        return GetDigitalValueWithTriggerType(gamepad.buttonSouth, trigger, out value);

                    case eControlType.DebugScriptMenuToggle:
                        return GetDigitalValueWithTriggerType(gamepad.leftShoulder, trigger, out value);

                    case eControlType.DebugMenuLeft:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.left, trigger, out value);

                    case eControlType.DebugMenuRight:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.right, trigger, out value);

                    case eControlType.DebugMenuUp:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.up, trigger, out value);

                    case eControlType.DebugMenuDown:
                        return GetDigitalValueWithTriggerType(gamepad.dpad.down, trigger, out value);
                }
            }

            return false;
        }
    }
}
