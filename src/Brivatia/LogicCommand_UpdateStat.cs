/*
 * Sends _statValue for _statID to the platform achievement manager and always finishes on the
 * first call, sending nothing when either manager is missing.
 */
using UnityEngine;

namespace brivatia
{
public class LogicCommand_UpdateStat : LogicCommand_Action
{
    public string _statID;
    public float _statValue;

    public override bool DoneExecuting()
    {
        AppManagerSomerville app = AppManagerSomerville.singleton;
        PlatformManager pManager = app.platformManager ? app.platformManager : null;
        PlatformAchievementManager aManager = pManager ? pManager.GetAchievementManager() : null;

        if (aManager)
            aManager.UpdateStat(_statID, _statValue);

        return true;
    }
}
}
