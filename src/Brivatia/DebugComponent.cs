using UnityEngine;

namespace brivatia {
    public class DebugComponent : MonoBehaviour {
        /// <summary>
        /// Editor-only note; nothing reads it at run time.
        /// </summary>
        public string debugInfo = "none";   // humanly reabdable info to set in editor
    }
}
