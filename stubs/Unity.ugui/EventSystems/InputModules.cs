// Stands in for the Unity UI package (UnityEngine.EventSystems.BaseInputModule, StandaloneInputModule): the
// modules exist and can be enabled or disabled; no input is read.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class StandaloneInputModule : BaseInputModule
    {
    }
}
