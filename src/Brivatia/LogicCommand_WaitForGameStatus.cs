/*
 * Condition that holds until the app reaches the chosen readiness stage; ExecuteImmediately passes
 * on the first poll.
 */
using UnityEngine;

namespace brivatia
{
public class LogicCommand_WaitForGameStatus : LogicCommand_Condition 
{
    public AppManagerSomerville.eExecuteMode executeMode;

    public override bool DoneExecuting()
    {
        switch (executeMode)
        {
            case AppManagerSomerville.eExecuteMode.WaitTillGameReady:
                return AppManagerSomerville.IsGameReady;
            case AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated:
                return AppManagerSomerville.IsGameAndMainPlayerReady;
            case AppManagerSomerville.eExecuteMode.ExecuteImmediately:
                return true;
        }

        // An executeMode outside the three handled values never passes.
        return false;
    }
    
    public override string DebugTextInfo()
    {
       return "Wait " + executeMode.ToString();
    }
}
}
