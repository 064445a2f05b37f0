/*
 * Fills a sediment debug panel every frame. It sets a fixed title and counts the chunks and
 * puddles reported by EnvironmentalSedimentSystem, along with how many of each cast shadows. Both
 * Text fields must be assigned, since neither is null-checked. OnClickClose turns the debug flag
 * off and hides the mouse.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Brivatia;

namespace brivatia
{
    public class DebugSedimentUI : MonoBehaviour
    {
        //
        // Params
        //
        public Text titleTextUI;
        public Text mainBodyTextUI;


        //
        // Events
        //
        public void OnClickClose()
        {
            HelperEditorSettings.DebugShowSedimentDebug = false;
            AppManager.SetMouseVisibility(false);
        }

        void Update()
        {
            string title = String.Format("Sediment Debug");
            titleTextUI.text = String.Format("{0}", title);


            // Stats
            int chunkCount = 0;
            int chunksWithShadow = 0;
            int puddleCount = 0;
            int puddlesWithShadow = 0;
            foreach (var chunk in Brivatia.EnvironmentalSedimentSystem.ChunksDebugInfo())
            {
                bool doesCastShadows = chunk.isShadowCasting;

                chunkCount++;
                chunksWithShadow += doesCastShadows ? 1 : 0;
            }
            foreach (var puddle in Brivatia.EnvironmentalSedimentSystem.PuddlesDebugInfo())
            {
                bool doesCastShadows = puddle.isShadowCasting;

                puddleCount++;
                puddlesWithShadow += doesCastShadows ? 1 : 0;
            }

            string text = "";
            text += string.Format("Chunks : x{0}", chunkCount);
            // The colour tag wraps the newline too; e.g. 12 chunks with 3 shadow casters gives
            // "Chunks : x12" followed by " (3 With shadows)" in cyan.
            text += UnityUtils.AddRichTextColourTag(String.Format(" ({0} With shadows)\n", chunksWithShadow), Color.cyan);

            text += string.Format("Puddles: x{0}", puddleCount);
            text += UnityUtils.AddRichTextColourTag(String.Format(" ({0} With shadows)\n", puddlesWithShadow), Color.cyan);

            mainBodyTextUI.text = text;
        }
    }
}
