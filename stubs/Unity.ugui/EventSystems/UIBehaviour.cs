// Stands in for the Unity UI package (UnityEngine.EventSystems.UIBehaviour): the base of the UI components, with
// the engine messages as protected virtual methods that derived components override.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
        }

        internal void SendRectTransformDimensionsChange()
        {
            OnRectTransformDimensionsChange();
        }
    }
}
