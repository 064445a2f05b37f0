// Stands in for the Unity Input System package (UnityEngine.InputSystem.HID): src/ imports the namespace and uses
// nothing in it; this one type makes the namespace exist for another assembly.
namespace UnityEngine.InputSystem.HID
{
    public class HID : InputDevice
    {
    }
}
