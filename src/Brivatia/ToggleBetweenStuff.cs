/*
 * Cycles which child of this object is active each time the toggle button is pressed. The first
 * ready frame records every ToggleBetweenStuff in the scene and the first active child; after
 * that, if a zone is set, the player being inside it disables the other toggles and allows
 * cycling, while being outside re-enables them all.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class ToggleBetweenStuff : MonoBehaviour
    {
        [SerializeField] private InputControllerSomerville.eControlType toggleButton =
            InputControllerSomerville.eControlType.ContextActionB;

        [SerializeField] [Tooltip("optional")] private ZoneBase zone;
        /// <summary>
        /// Includes this component; the loop below skips disabling it.
        /// </summary>
        private ToggleBetweenStuff[] otherToggles;

        private GameObject activeItem;
        private float previousInput;
        private List<GameObject> items = new List<GameObject>();
        private int index;
        private bool initialized;

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (!initialized)
                {
                    Initialize();
                }

                if (zone)
                {
                    foreach (var t in otherToggles)
                    {
                        // Disabled toggles stop updating, so the toggle whose zone holds the
                        // player keeps the others off until the player leaves it.
                        if (t != this && zone.IsInside(GetPlayerPos()))
                        {
                            t.enabled = false;
                        }
                        else
                        {
                            t.enabled = true;
                        }
                    }
                }

                if (!zone || zone.IsInside(GetPlayerPos()))
                {
                    UpdateActiveItem();
                }
                
            }
        }

        private void Initialize()
        {
            otherToggles = FindObjectsOfType<ToggleBetweenStuff>();
            ResetItemList();
            bool found = false;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].activeInHierarchy)
                {
                    found = true;
                    index = i;
                    break;
                }
            }

            if (found)
            {
                activeItem = items[index];
            }
            else
            {
                // With no active child, -1 makes the first press select child 0.
                index = -1;
            }
        }

        private void ResetItemList()
        {
            items.Clear();
            for (int i = 0; i < transform.childCount; i++)
            {
                items.Add(transform.GetChild(i).gameObject);
            }
        }

        private void UpdateActiveItem()
        {
            float input;
            AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(toggleButton,
                out input, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
            // A press counts only when the value differs from the previous frame's, so a repeated
            // reading of the same value does nothing.
            if (input > 0 && input != previousInput)
            {
                // Rebuilt on each press so children added or removed since Initialize are
                // included.
                ResetItemList();

                // Wraps around: with three children, index 2 goes back to 0.
                if (index >= items.Count - 1)
                {
                    index = 0;
                }
                else
                {
                    index++;
                }

                // Everything is switched off first so only the chosen child ends up active.
                foreach (var item in items)
                {
                    item.SetActive(false);
                }

                activeItem = items[index];
                activeItem.SetActive(true);
            }
            previousInput = input;
        }

        private Vector3 GetPlayerPos()
        {
            return AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position;
        }
    }
}
