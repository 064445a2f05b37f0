// Stands in for the Unity UI package (UnityEngine.EventSystems.BaseInputModule, StandaloneInputModule): the
// modules exist and can be enabled or disabled. The event system has its enabled module process each frame: the
// standalone module sends a press of the Input Manager's submit button to the selected object; it reads no pointer
// and sends no navigation.
namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        public virtual void Process()
        {
        }
    }

    public class StandaloneInputModule : BaseInputModule
    {
        public string submitButton { get; set; } = "Submit";

        public override void Process()
        {
            EventSystem eventSystem = GetComponent<EventSystem>();
            if (Input.GetButtonDown(submitButton))
            {
                EventSystem.Send<ISubmitHandler>(eventSystem.currentSelectedGameObject, handler => handler.OnSubmit(new BaseEventData(eventSystem)));
            }
        }
    }
}
