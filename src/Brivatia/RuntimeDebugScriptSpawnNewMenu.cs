/*
 * Debug menu action that opens a nested selection menu listing its own items through DebugManager.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RuntimeDebugScriptSpawnNewMenu : RuntimeDebugScriptBase
    {
        public List<RuntimeDebugScriptBase> items = new List<RuntimeDebugScriptBase>();

        public override void OnSelect()
        {
            DebugManager.singleton.OpenDebugScriptSelectMenu(items);
        }

    }
}
