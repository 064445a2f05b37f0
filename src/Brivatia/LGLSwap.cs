/*
 * Cycles through a list of LinearGameplayLogic objects so that at most one runs. Start stops every
 * entry, so none runs before the first press. Each press then stops the current entry and restarts
 * the next one, wrapping at the end.
 */
using UnityEngine;

namespace brivatia
{
    public class LGLSwap : MonoBehaviour
    {
        [SerializeField] LinearGameplayLogic[] list;
        [SerializeField] InputControllerSomerville.eControlType control = InputControllerSomerville.eControlType.ContextActionB;
        int selection;

        void Start()
        {
            for (int count = list.Length, i = 0; i < count; i++)
                list[i].Stop();
        }

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(control, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                Select((selection + 1) % list.Length);
        }

        void Select(int i)
        {
            // With a single entry, i equals selection, so that entry is stopped and then
            // restarted.
            list[selection].Stop();
            list[i].Restart();
            selection = i;
        }
    }
}
