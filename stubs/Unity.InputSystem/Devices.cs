// Stands in for the Unity Input System package (UnityEngine.InputSystem.InputDevice, Gamepad, InputSystem,
// UnityEngine.InputSystem.Utilities.ReadOnlyArray<T>): no device is attached, so the device list is empty and
// there is no current gamepad.
using System;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        public StickControl leftStick { get; } = new StickControl();

        public StickControl rightStick { get; } = new StickControl();

        public ButtonControl leftTrigger { get; } = new ButtonControl();

        public ButtonControl rightTrigger { get; } = new ButtonControl();

        public ButtonControl leftShoulder { get; } = new ButtonControl();

        public ButtonControl buttonSouth { get; } = new ButtonControl();

        public ButtonControl buttonEast { get; } = new ButtonControl();

        public ButtonControl buttonWest { get; } = new ButtonControl();

        public ButtonControl selectButton { get; } = new ButtonControl();

        public ButtonControl startButton { get; } = new ButtonControl();

        public DpadControl dpad { get; } = new DpadControl();
    }

    public static class InputSystem
    {
        public static ReadOnlyArray<InputDevice> devices
        {
            get { return new ReadOnlyArray<InputDevice>(Array.Empty<InputDevice>()); }
        }
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    public struct ReadOnlyArray<TValue>
    {
        private readonly TValue[] m_Array;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
        }

        public int Count
        {
            get { return m_Array != null ? m_Array.Length : 0; }
        }

        public TValue[] ToArray()
        {
            return m_Array != null ? (TValue[])m_Array.Clone() : Array.Empty<TValue>();
        }
    }
}
