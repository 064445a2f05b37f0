using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace brivatia
{
    // This should be added to a prefab so we can always have values/parameters to read from
    public class RuntimeDebugScripts : MonoBehaviour
    {
        /// <summary>
        /// Kept on a prefab so the script assets and their parameters always have a place to be
        /// read from.
        /// </summary>
        public List<RuntimeDebugScriptBase> items;
    }
}
