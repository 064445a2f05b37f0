/*
 * Shows a live rope status panel from JSObiManager.Singleton. Every frame it lists each active
 * item's rope info as a numbered line. It also writes a coloured headline counting how many of
 * those items report IsWantedOn.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{
    public class DebugRopeUI : MonoBehaviour
    {
        //
        // Params
        //
        public Text headlineTextUI;
        public Text infoTextUI;


        void SetHeadlineText(string text)
        {
            if (headlineTextUI)
            {
                headlineTextUI.text = text;
            }
        }
        void SetInfoText(string text)
        {
            if (infoTextUI)
            {
                infoTextUI.text = text;
            }
        }

        void Update()
        {
            JSObiManager manager = JSObiManager.Singleton;
            // Without a manager only the headline changes, and the info text keeps its last value.
            if (manager == null)
            {
                SetHeadlineText("JSObiManager does not exist");
                return;
            }

            int activeCount = 0;
            string infoString = "";
            for (int index = 0; index < manager.ActiveItems.Count; ++index)
            {
                JSObiItem item = manager.ActiveItems[index];

                string str = item.GetRopeInfo();
                infoString += String.Format("{0}. {1}\n", index + 1, str);

                if (item.IsWantedOn())
                {
                    activeCount++;
                }
            }
            SetInfoText(infoString);

            string headline = String.Format("No ropes active - {0} found", manager.ActiveItems.Count);
            // Colour choice: no wanted ropes gives green, exactly one gives cyan, two or more give
            // red; e.g. 2 wanted of 5 reads "2 of 5 Ropes Active" in red.
            if (activeCount > 0)
            {
                headline = String.Format("{0} of {1} Ropes Active", activeCount, manager.ActiveItems.Count);
                headline = UnityUtils.AddRichTextColourTag(headline, activeCount > 1 ? Color.red : Color.cyan);
            }
            else
            {
                headline = UnityUtils.AddRichTextColourTag(headline, Color.green);
            }
            SetHeadlineText(headline);
        }
    }

}
