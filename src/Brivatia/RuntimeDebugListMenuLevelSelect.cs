/*
 * Builds a reload-point picker on top of the list menu and restarts the game from the chosen
 * point. The constructor walks each game progression definition's jump stages, then the linear
 * debug scene array. For each entry it adds a display row to a string list and, in the same order,
 * the name to load to reloadPoints, so menu row k maps to reloadPoints[k-1]. OnSelect closes the
 * menu and hands that name to AppManagerSomerville.
 */
using System;
using System.Collections.Generic;
using Brivatia;
using UnityEngine;


namespace brivatia
{
    public class RuntimeDebugListMenuLevelSelect : RuntimeDebugListMenu
    {
        List<string> reloadPoints;

        /// <summary>
        /// Two parallel three-colour palettes, indexed by the order in which main scenes first
        /// appear. The main palette is used only for the first reload point of each main scene.
        /// </summary>
        List<UnityEngine.Color> levelColours;
        List<UnityEngine.Color> mainLevelColours;

        static UnityEngine.Color Make(int r, int g, int b)
        {
            return new UnityEngine.Color(r / 255.0f, g / 255.0f, b / 255.0f);
        }


        private Color GetLevelColour(int index, bool isMainScene)
        {

            // Both lists are indexed modulo levelColours.Count, so they need the same length. The
            // fourth main scene (index 3) gets 3 % 3 = 0, the first colour again.
            int li = index % levelColours.Count;
            if (!isMainScene)
            {
                return levelColours[li];
            }
            else
            {
                return mainLevelColours[li];
            }
        }
        public RuntimeDebugListMenuLevelSelect()
        {
            this.reloadPoints = new List<string>();

            this.levelColours = new List<Color>
            {
                Make(0, 192, 255),
                Make(255, 216, 0),
                Make(76, 255, 0)
            };

            this.mainLevelColours = new List<Color>
            {
                Make(40, 232, 255),
                Make(255, 256, 40),
                Make(116, 255, 40)
            };

            reloadPoints.Clear();
            List<string> l = new List<string>();

            {
                MasterGameDefinition mgd = AppManagerSomerville.MasterGameDefinition;
                // If there is no master game definition, the menu opens with only the title and
                // cancel rows, and currentItemIndex stays at 1.
                if (mgd)
                {

                    GameProgressionDefinitionMaster gpm = mgd.gameProgressionDefinitionMaster;

                    List<StreamableScene> mainScenes = new List<StreamableScene>();

                    for (int i = 0; i < gpm.definitions.Count; i++)
                    {

                        List<GameProgressionReloadPoint> hackList = gpm.definitions[i].DebugGetAllJumpStageNames();

                        for (int j = 0; j < hackList.Count; j++)
                        {
                            bool isMainScene = false;

                            // This is added in step with the row text added to l below, so the two
                            // lists stay aligned entry for entry.
                            reloadPoints.Add(hackList[j].developerName);

                            // The first jump stage seen for a main scene becomes that scene's
                            // headline row. Later stages with the same main scene become numbered
                            // rows in the scene's ordinary colour.
                            if (!mainScenes.Contains(hackList[j].mainScene))
                            {
                                mainScenes.Add(hackList[j].mainScene);
                                isMainScene = true;
                            }

                            int mainSceneIndex = mainScenes.IndexOf(hackList[j].mainScene);
                            var col = GetLevelColour(mainSceneIndex, isMainScene);




                            string cleanName = hackList[j].developerName.Replace("mainscene_", "");
                            // Numbering is j + 1 within one definition, so it restarts at 1 for
                            // each definition. For example, "mainscene_Docks" as the second stage
                            // shows as "2. Docks", or as "* * *  DOCKS  * * *" when it is the
                            // first stage of its main scene.
                            string text = string.Format("{0}. {1}", j + 1, cleanName);
                            if (isMainScene)
                            {
                                text = string.Format("* * *  {0}  * * *", cleanName.ToUpper());
                            }

                            l.Add(UnityUtils.AddRichTextColourTag(text, col));
                        }
                    }



                    // add DEBUG reload points to the list
                    for (int i = 0; i < mgd.currentSettings.LinearSceneArray.Count; i++)
                    {
                        // Debug rows reload by scene file name. They are shown in cyan and
                        // numbered from 1.
                        var elem = mgd.currentSettings.LinearSceneArray[i];

                        string an = string.Format("Debug #{0} [{1}]", i + 1
                            , UnityUtils.AddRichTextColourTag(elem.mainSceneFile.SceneName, Color.cyan));
                        l.Add(an);
                        reloadPoints.Add(elem.mainSceneFile.SceneName);
                    }

                    string currentActiveReloadPoint = AppManagerSomerville.singleton.GetActiveReloadPointName();
                    // If the active name is not in the list, IndexOf gives -1 and the selection
                    // starts on row 0, the title row.
                    currentItemIndex = reloadPoints.IndexOf(currentActiveReloadPoint) +1; // +1 because we ignore the title

                }
            }
            SetOptions("Reload Point Select", l.ToArray(), "Cancel");
        }

        /// <summary>
        /// Closes the menu first, so it goes away whether or not the row maps to a reload point.
        /// The cancel row gives i == reloadPoints.Count, so selecting it only closes the menu.
        /// </summary>
        public override void OnSelect()
        {
            base.OnSelect();

            this.OnExit();

            int i = currentItemIndex - 1;
            if (i >= 0 && i < reloadPoints.Count)
            {
                string r = reloadPoints[i];
                DebugManager.PostMessage($"Selected reload point < {r} >");
                AppManagerSomerville.singleton.SetActiveReloadPoint(r);
                AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint(r, false);
            }

        }
    }
}
