// Stands in for the Unity Input System package (UnityEngine.InputSystem.InputAction, InputActionAsset): no device
// is attached, so an action has no active control and reads zero; no action asset data is loaded, so an asset
// holds no actions and a look-up by name finds none.
namespace UnityEngine.InputSystem
{
    public sealed class InputAction
    {
        public InputControl activeControl
        {
            get { return null; }
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            return default(TValue);
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        public InputAction this[string actionNameOrId]
        {
            get { return null; }
        }
    }
}
