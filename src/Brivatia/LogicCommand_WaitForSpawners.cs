/*
 * Condition that passes once every listed spawner exists and has a spawnedItem; a missing spawner
 * keeps it waiting, and an empty list passes at once.
 */
using UnityEngine;

namespace brivatia
{
public class LogicCommand_WaitForSpawners : LogicCommand_Condition
{
    public BaseSpawner[] spawners;

    public override bool DoneExecuting()
    {
        for (int i = 0, l = spawners.Length; i < l; ++i)
        {
            if (!spawners[i] || !spawners[i].spawnedItem)
                return false;
        }

        return true;
    }

    public override string DebugTextInfo()
    {
        return "Wait for " + ListObjectNames(spawners, " and ") + " to spawn their items.";
    }
}
}
