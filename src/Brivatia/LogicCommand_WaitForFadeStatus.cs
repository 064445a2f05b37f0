/*
 * Condition that polls the screen fade manager and holds until it reports the chosen fadeState; it
 * stays false while the game is not ready, since the fade manager is reached through the app
 * singleton.
 */
using UnityEngine;

namespace brivatia
{
public class LogicCommand_WaitForFadeStatus : LogicCommand_Condition
{
    public enum eFadeState
    {
        NoFade,
        StartedFadingToBlack,
        BlackScreen,
        StartedFadingToGame
    }

    public eFadeState fadeState;

    public override bool DoneExecuting()
    {
        if (!AppManagerSomerville.IsGameReady)
            return false;

        switch (fadeState)
        {
            case eFadeState.NoFade:
                return AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn();
            // StartedFadingToBlack and StartedFadingToGame also pass once the fade has already
            // finished in that direction.
            case eFadeState.StartedFadingToBlack:
                return AppManagerSomerville.singleton.screenFadeManager.IsFadingOutOrAlreadyFadedOut();
            case eFadeState.BlackScreen:
                return AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut();
            case eFadeState.StartedFadingToGame:
                return AppManagerSomerville.singleton.screenFadeManager.IsFadedInOrAlreadyFadingIn();
        }

        return false;
    }
    
    public override string DebugTextInfo()
    {
       return "Wait until " + fadeState.ToString();
    }
}
}
