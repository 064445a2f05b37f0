// Stands in for the Unity UI package (UnityEngine.UI.Toggle): whether it is on is kept and read back.
namespace UnityEngine.UI
{
    public class Toggle : Selectable
    {
        public bool isOn { get; set; }
    }
}
