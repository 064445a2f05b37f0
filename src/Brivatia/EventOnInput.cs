/*
 * Invokes a UnityEvent when the configured control reports input in the chosen trigger mode. It
 * checks once per frame, and only after the app manager reports the game ready.
 */
using UnityEngine;
using UnityEngine.Events;

namespace brivatia
{
    public class EventOnInput : MonoBehaviour
    {
        public UnityEvent eventToFire;

        public InputControllerSomerville.eControlType input = InputControllerSomerville.eControlType.ContextActionB;

        private void Update()
        {
            if (AppManagerSomerville.IsGameReady)
            {
                // Uses the press-frame trigger mode. The control defaults to ContextActionB and
                // can be changed in the inspector.
                if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(input, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                {
                    eventToFire.Invoke();
                }
            }
        }
    }
}
