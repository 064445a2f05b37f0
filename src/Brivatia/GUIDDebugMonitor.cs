/*
 * Runs after the game is ready and streaming has finished, on the first frame no debug dialog is
 * open. It posts one debug message per m_CrossSceneObjectGUIDs entry, pairing the GUID with the
 * resolved object's name and, when present, its GuidComponent debug info. It reports only once.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class GUIDDebugMonitor : MonoBehaviour
    {
        public GameObject target;
        public bool show = true;
        public Vector3 textOffset;

        /// <summary>
        /// Latches after the first report so the messages are not reposted every frame.
        /// </summary>
        private bool shown = false;

        /// <summary>
        /// Falls back to this component's own GameObject when no target is set.
        /// </summary>
        public GameObject Target => target ? target : this.gameObject;

        void Update()
        {
            if (!AppManagerSomerville.IsGameReady)
                return;

            if (AppManagerSomerville.singleton.streamManager.IsBusy())
                return;

            if (show && !shown && !DebugManager.AnyDebugDialogActive)
            {
                // Set before looping, so later frames skip the report.
                shown = true;
                for (int i = 0; i < m_CrossSceneObjectGUIDs.Count; i++)
                {
                    var obj = m_CrossSceneObjectGUIDs[i].gameObject;
                    // An entry whose object does not resolve prints as "GUID => null" and gets no
                    // extra info.
                    var str = $"{m_CrossSceneObjectGUIDs[i].GetGUID.ToString()} => {(obj ? obj.name : "null")}";

                    if (obj)
                    {
                        var guid = obj.GetComponent<GuidComponent>();
                        if (guid)
                        {
                            str += $"[{guid.DebugInfo}]";
                        }
                    }

                    DebugManager.PostMessage(str);
                }
            }
        }

        /// <summary>
        /// Returns the Target's GuidComponent GUID as a string, or a fixed message when the
        /// component is absent.
        /// </summary>
        private string GetGuid()
        {
            var comp = Target.GetComponent<GuidComponent>();
            if (!comp)
            {
                return "No GuidComponent";
            }
            var positionGuid = comp.GetGuid();
            return positionGuid.ToString();
        }

        public List<GuidReference> m_CrossSceneObjectGUIDs;
    }
}
