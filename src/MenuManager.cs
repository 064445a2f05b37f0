/*
 * Opens menu pages by prefab name and feeds frame-edge directional and trigger input to the single
 * active page. OnUpdate must be called by an outside owner. It does nothing unless the app manager
 * is in use and the active page has fully opened. Opening a page asks the previous one to close,
 * instantiates the new one under menuInstanceParent, and runs OnInitialise before OnRequestOpen.
 * RequestCloseMenu destroys every page spawned so far.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    public Transform menuInstanceParent;

    public List<MenuPage> menuPagePrefabs;

    /// <summary>
    /// The most recently opened page; only this page receives input.
    /// </summary>
    private MenuPage activeMenu;

    public string menuAudioEvent = "Play_UICursorMoved";

    public void OnStart()
    {
    }

    public void OnUpdate(float elapsed)
    {
        UpdateInputs(elapsed);
    }

    private void UpdateInputs(float elapsed)
    {
        if (!AppManagerSomerville.IsInUse)
        {
            return;
        }

        if (activeMenu == null || !activeMenu.IsFullyActive)
        {
            return;
        }

        InputControllerSomerville controller = AppManagerSomerville.singleton.inputControllerManager.currentInputController;

        MenuInput input = new MenuInput();
        // Directions trigger only on the frame they are pressed, so holding a direction moves one
        // step. The trigger likewise fires only on the frame it is pressed.
        input.up = controller.GetInput(InputControllerSomerville.eControlType.DebugMenuUp, out float _, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        input.down = controller.GetInput(InputControllerSomerville.eControlType.DebugMenuDown, out _, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        input.left = controller.GetInput(InputControllerSomerville.eControlType.DebugMenuLeft, out _, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        input.right = controller.GetInput(InputControllerSomerville.eControlType.DebugMenuRight, out _, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        input.trigger = controller.GetInput(InputControllerSomerville.eControlType.DebugGameActionA, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);

        activeMenu.OnInput(input);
    }

    public MenuPage FindMenu(string id)
    {
        // Matches against each prefab's GameObject name; the first match wins and null means none
        // matched.
        foreach (MenuPage menu in menuPagePrefabs)
        {
            if (menu.name == id)
            {
                return menu;
            }
        }
        return null;
    }


    /// <summary>
    /// Every instantiated page, including ones that a later open replaced.
    /// </summary>
    List<GameObject> spawnedItems = new List<GameObject>();

    public void RequestOpenMenu(string id)
    {
        MenuPage page = FindMenu(id);
        if (page == null)
        {
            return;
        }

        if (activeMenu)
        {
            // The old page only starts fading out and remains in spawnedItems until
            // RequestCloseMenu.
            activeMenu.OnRequestClose();
        }

        activeMenu = GameObject.Instantiate<MenuPage>(page, menuInstanceParent);

        if(activeMenu)
        {
            spawnedItems.Add(activeMenu.gameObject);
            // OnInitialise must collect the items before OnRequestOpen activates the page.
            activeMenu.OnInitialise();
            activeMenu.OnRequestOpen();
        }
    }

    public void RequestCloseMenu()
    {
        foreach(GameObject fo in spawnedItems)
        {
            SomervilleUtils.EnsureLegalDestroy(fo, false);
        }
    }
}
