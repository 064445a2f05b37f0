/*
 * Shows one GameObject from a list at a time. Each press of the configured control made while the
 * player stands inside the zone hides the current one and shows the next, wrapping at the end.
 * Start shows entry 0, to match selection's starting value.
 */
using UnityEngine;

namespace brivatia
{
    public class SelectionZone : MonoBehaviour
    {
        [SerializeField] ZoneBase zone;
        [SerializeField] GameObject[] list;
        [SerializeField] InputControllerSomerville.eControlType control = InputControllerSomerville.eControlType.ContextActionB;
        int selection;

        void Start()
        {
            list[0].SetActive(true);
            for (int a = 1; a < list.Length; a++)
                list[a].SetActive(false);
        }

        void Update()
        {
            // All three checks must pass, and the zone test comes last, so it runs only on frames
            // where the control was pressed.
            if (AppManagerSomerville.IsGameAndMainPlayerReady
                && AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(control, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly)
                && zone.IsInside(AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.position))
                Select((selection + 1) % list.Length);
        }

        void Select(int i)
        {
            list[selection].SetActive(false);
            list[i].SetActive(true);
            selection = i;
        }
    }
}
