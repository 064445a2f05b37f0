// Stands in for the Unity Input System package (UnityEngine.InputSystem.InputControl and
// UnityEngine.InputSystem.Controls: ButtonControl, StickControl, DpadControl): no device is attached, so every
// control reads zero and no button is pressed.
namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public TValue ReadValue()
        {
            return default(TValue);
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public bool isPressed
        {
            get { return false; }
        }

        public bool wasPressedThisFrame
        {
            get { return false; }
        }

        public bool wasReleasedThisFrame
        {
            get { return false; }
        }
    }

    public class StickControl : InputControl<Vector2>
    {
    }

    public class DpadControl : InputControl<Vector2>
    {
        public ButtonControl up { get; } = new ButtonControl();

        public ButtonControl down { get; } = new ButtonControl();

        public ButtonControl left { get; } = new ButtonControl();

        public ButtonControl right { get; } = new ButtonControl();
    }
}
