/*
 * Runs a list of AutoPlayContent in order and shows the latest autoplay debug messages. OnUpdate,
 * driven from outside, starts once the game is ready by picking the first content with a section
 * for the active reload point. When a content finishes, TriggerNext starts the next one from its
 * first section. isRunning is cleared whenever the game is not ready, so a fresh start is tried
 * once it is ready again.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace brivatia
{
    [AddComponentMenu("brivatia/Core/AutoPlayManager")]
    public class AutoPlayManager : MonoBehaviour
    {
        public List<AutoPlayContent> contents;
        List<string> debugLines = new List<string>();

        bool isRunning;
        int lastContentIndexActive = -1;

        public TextMeshProUGUI textUI;
        const int MaxLines = 4;

        int counter;

        public static void TriggerNext()
        {
            if (AppManagerSomerville.singleton.autoPlayManagerInstance)
                AppManagerSomerville.singleton.autoPlayManagerInstance._TriggerNext();
        }

        void _TriggerNext()
        {
            ++lastContentIndexActive;

            if (lastContentIndexActive < contents.Count)
            {
                // On failure isRunning stays true, so OnUpdate does not retry while the game stays
                // ready.
                if (!contents[lastContentIndexActive].StartAutoPlay(null, true))
                {
                    SetDebugText(string.Format("Failed to start content {0}", contents[lastContentIndexActive].name));
                    return;
                }
            }
            else
            {
                SetDebugText(string.Format("No more autoplay content found"));
            }
        }


        public static void SetDebugText(string text)
        {
            if (AppManagerSomerville.singleton.autoPlayManagerInstance)
                AppManagerSomerville.singleton.autoPlayManagerInstance._SetDebugText(text);
        }

        /// <summary>
        /// Messages are dropped when textUI is unset. counter grows once per line written, not per
        /// message, so the first three calls number 1, then 2 and 3, then 4 to 6; the newest line
        /// follows a separator.
        /// </summary>
        void _SetDebugText(string text)
        {
            if (textUI)
            {
                debugLines.Add(text);

                if (debugLines.Count > MaxLines)
                {
                    debugLines.RemoveAt(0);
                }


                string toWrite = "";
                for (int i = 0; i < debugLines.Count; ++i)
                {
                    if (i == debugLines.Count - 1)
                        toWrite += "===============\n";
                    toWrite += string.Format("{0}. {1}\n", ++counter, debugLines[i]);
                }

                textUI.text = toWrite;
            }
        }


        public void OnUpdate(float elapsed)
        {
            if (AppManagerSomerville.IsGameReady)
            {
                if (!isRunning && TryStart())
                    isRunning = true;    
            }    
            else
            {
                isRunning = false;
            }
        }

        bool TryStart()
        {
            var reloadPoint = AppManagerSomerville.singleton.GetActiveReloadPoint();

            bool StartedOK = false;

            for (int i = 0; i < contents.Count; ++i)
            {
                if (contents[i].StartAutoPlay(reloadPoint, true)) // reloadPoint may be null
                {
                    // Recorded so TriggerNext continues with the content after this one.
                    lastContentIndexActive = i;
                    StartedOK = true;
                    break;
                }
            }

            SetDebugText(string.Format("Starting {0} {1}", reloadPoint ? reloadPoint.developerName : "no-reload-point", StartedOK ? "OK" : "Failed"));

            return StartedOK;
        }
    }
}
