/*
 * When the trigger is pressed, runs one configured command: close the owning page, quit, fade,
 * unfade, or restart the game. It always returns false, so other components on the same item also
 * receive the input.
 */
using UnityEngine;

public class MenuPageItemComponentDoCommand : MenuPageItemComponent
{
    public enum eCommand
    {
        None,
        CloseMenu,
        ExitApplication,
        TriggerFadeScreen,
        TriggerUnfadeScreen,

        StartGame,
    }
    public eCommand command = eCommand.None;

    public override bool OnInput(MenuPageItem owningItem, MenuInput input)
    {
        if(input.trigger)
        {
            switch(command)
            {
                case eCommand.CloseMenu:
                    // Starts the page fading out; the page deactivates itself once its lerp
                    // reaches 0.
                    owningItem.owningPage.OnRequestClose();
                    break;

                case eCommand.ExitApplication:
                    // Application.Quit has no effect while running in the editor.
                    Application.Quit();
                    break;

                case eCommand.TriggerFadeScreen:
                    AppManagerSomerville.singleton.screenFadeManager.RequestFade(true, -1);
                    break;

                case eCommand.TriggerUnfadeScreen:
                    AppManagerSomerville.singleton.screenFadeManager.RequestFade(false, -1);
                    break;

                case eCommand.StartGame:
                    {
                        AppManagerSomerville.singleton.RequestRestartGame();
                        break;
                    }

            }
        }
        return false;
    }
}
