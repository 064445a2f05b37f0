/*
 * Base state for a StateController. It stores the controller in OnInitialise, resets stateAge in
 * OnBegin and accumulates it in OnUpdate, which returns the next state or null to stay.
 */
using UnityEngine;

namespace brivatia
{
    public class StateBase : MonoBehaviour
    {
        protected StateController controller;
        protected float stateAge = 0.0f;

        public virtual void OnInitialise(StateController _controller)
        {
            controller = _controller;
        }

        public virtual void OnBegin()
        {
            stateAge = 0.0f;
        }

        public virtual void OnEnd()
        {

        }

        public virtual StateBase OnUpdate(float elapsed)
        {
            stateAge += elapsed;
            return (null);
        }
    }
}
