/*
 * Switches an item between a draggable interaction and one or two 0–1 interactions, based on the
 * aim direction of the player using it. A mostly vertical aim while dragging disables
 * baseInteraction and enters Interaction01 mode. In that mode, whenever every present 0–1 value is
 * at zero, the interaction whose bounding zone is closer to the player is enabled. Draggable mode
 * returns once the aim has been non-vertical, or no client has been present, for END01 seconds in
 * a row and the values are at zero.
 */
using UnityEngine;

namespace brivatia
{
    public class VerticalStickSwapInteraction : MonoBehaviour
    {
        [SerializeField]
        private CharacterItemInteractionBase baseInteraction;
        [SerializeField]
        private CharacterItemInteraction01 interaction01Front;
        [SerializeField]
        private CharacterItemInteraction01 interaction01Back;

        /// <summary>
        /// Seconds of non-vertical input needed before returning to draggable mode.
        /// </summary>
        private const float END01 = 0.5f;
        /// <summary>
        /// Accumulated time toward END01. Any vertical input resets it.
        /// </summary>
        private float end01Time;

        /// <summary>
        /// The None mode hits the default branch, so nothing happens in it.
        /// </summary>
        private enum eMode { None, Draggable, Interaction01 }

        private eMode currentMode = eMode.Draggable;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                switch (currentMode)
                {
                    case eMode.Draggable:
                        EntityBase player = baseInteraction.GetCurrentClient();
                        Vector2 aim = new Vector2(0, 0);
                        // The aim is used only when the controller reports input.
                        if (player && player.cached_EntityComponentInteractionController.GetUserInputAim2D(ref aim))
                        {
                            // Ties count as horizontal. An aim of (0.5, 0.5) stays draggable,
                            // while (0.3, 0.6) switches.
                            if (Mathf.Abs(aim.y) > Mathf.Abs(aim.x))
                            {
                                baseInteraction.enabled = false;
                                currentMode = eMode.Interaction01;
                                end01Time = 0;
                            }
                        }
                        break;
                    case eMode.Interaction01:
                        // The active side can be swapped or re-enabled only while the values are
                        // at 0.
                        bool b01Done = (interaction01Front.Get01Value() == 0);
                        if (interaction01Back)
                        {
                            b01Done &= (interaction01Back.Get01Value() == 0);
                        }

                        Transform playerTracker = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;
                        if (b01Done)
                        {
                            if (interaction01Back)
                            {
                                // Compares squared distances from the player tracker to each
                                // bounding zone. A tie enables the back interaction.
                                float distFront = (playerTracker.position - interaction01Front.boundingZone.GetClosestPoint(playerTracker.position)).sqrMagnitude;
                                float distBack = (playerTracker.position - interaction01Back.boundingZone.GetClosestPoint(playerTracker.position)).sqrMagnitude;
                                if (distFront < distBack)
                                {
                                    interaction01Back.enabled = false;
                                    interaction01Front.enabled = true;
                                }
                                else
                                {
                                    interaction01Front.enabled = false;
                                    interaction01Back.enabled = true;
                                }
                            }
                            else
                            {
                                interaction01Front.enabled = true;
                            }
                        }
                       

                        // The front client is preferred, and the back interaction is asked only
                        // when the front has none.
                        EntityBase currentClient = interaction01Front.GetCurrentClient();
                        if (!currentClient && interaction01Back)
                        {
                            currentClient = interaction01Back.GetCurrentClient();
                        }
                        Vector2 clientAim = new Vector2(0, 0);
                        if (currentClient)
                        {
                            currentClient.cached_EntityComponentInteractionController.GetUserInputAim2D(ref clientAim);
                        }
                        // No client, or a horizontal or tied aim, counts toward leaving this mode.
                        if (!currentClient || Mathf.Abs(clientAim.y) <= Mathf.Abs(clientAim.x))
                        {
                            end01Time += Time.deltaTime;
                            // The timer can build up while a value is above zero, but the switch
                            // waits until the values are back at zero.
                            if (end01Time >= END01 && b01Done)
                            {
                                // Restores dragging and disables both 0–1 interactions, so none
                                // stays enabled in draggable mode.
                                baseInteraction.enabled = true;
                                interaction01Front.enabled = false;
                                if (interaction01Back)
                                {
                                    interaction01Back.enabled = false;
                                }

                                currentMode = eMode.Draggable;
                            }
                        }
                        else
                        {
                            // A vertical aim from a client restarts the END01 countdown.
                            end01Time = 0;
                        }
                        break;
                    default:
                        return;
                }
                
            }
        }
    }
}
