/*
 * Supplies controls from on-screen widgets instead of Unity input. Each OnScreenControl links an
 * eControlType to a widget read either as a joystick axis or as a button. OnSetActive shows or
 * hides the whole widget root as schemes are switched.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class InputControllerSomervilleOnScreenController : InputControllerSomerville
    {
        [System.Serializable]
        public class OnScreenControl
        {
            public enum eType
            {
                Button,
                AxisX,
                AxisY
            }

            public eControlType controlType;
            public OnScreenControllerDefinition ui;
            public eType type;
        }

        public GameObject MasterVisuals;

        public List<OnScreenControl> onScreenControls;

        public override void OnSetActive(bool active)
        {
            // Skips SetActive when the root is already in the requested state.
            if (MasterVisuals.activeSelf != active)
            {
                MasterVisuals.SetActive(active);
            }
        }

        /// <summary>
        /// The default trigger here differs from the base, but C# takes default arguments from the
        /// compile-time type, so calls through an InputControllerSomerville reference pass OnHeld.
        /// The first matching entry wins.
        /// </summary>
        public override bool GetInput(eControlType type, out float value, eTrigger trigger = eTrigger.OnFrameWeWerePressedOnly)
        {
            foreach (OnScreenControl control in onScreenControls)
            {
                if (control.controlType == type)
                {
                    switch (control.type)
                    {
                        // Axes report true for any trigger and give the widget's raw value, with
                        // no dead-zone rescale.
                        case OnScreenControl.eType.AxisX:
                            control.ui.GetCurrentJoystickValues(out Vector2 joystickValue);
                            value = joystickValue.x;
                            return true;

                        case OnScreenControl.eType.AxisY:
                            control.ui.GetCurrentJoystickValues(out Vector2 joystickValue2);
                            value = joystickValue2.y;
                            return true;

                        default:
                            // Buttons report their value through the widget's own trigger test and
                            // return whether that test passes.
                            value = control.ui.GetIsPressed(trigger) ? 1 : 0;
                            return value != 0;
                    }
                }
            }

            value = 0;
            return false;
        }
    }
}
