/*
 * Flips the active state of each listed object on the frame ContextActionB is pressed while the
 * player entity is inside the zone. Nothing runs until the game and main player are ready.
 */
using UnityEngine;

namespace brivatia
{
    public class SimpleSwitch : SpawnableItem{
        [SerializeField] private ZoneBase zone;
        [SerializeField] private GameObject[] toEnable;
        private void Update()
        {
            if(AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                Transform my = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
                if(zone.IsInside(my.position) &&
                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB,InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly))
                {
                    // Uses activeInHierarchy, so an object that is active itself but sits under an
                    // inactive parent reads false and gets SetActive(true).
                    foreach(var go in toEnable)
                        go.SetActive(!go.activeInHierarchy);
                }
            }
        }
    }
}
