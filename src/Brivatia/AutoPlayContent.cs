/*
 * Gathers the AutoPlaySections and AutoPlayCommands under this object on first use and runs the
 * commands one after another. StartAutoPlay arms the initial step of the first section whose
 * reload point matches. Each finished command calls TriggerNext to arm the next one in allSteps,
 * so a run started in a later section continues through the rest. After the last command, control
 * passes to AutoPlayManager for the next content.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Core/AutoPlayContent")]
    public class AutoPlayContent : MonoBehaviour
    {
        bool initialiseData = true;

        bool showDebugInfo;

        List<AutoPlayCommand> allSteps;
        List<AutoPlaySection> sections;

        void EnsureInitialised()
        {
            if (!initialiseData)
                return;

            initialiseData = false;								// this must be first because Awake can be called before Appmanager has attached scripts
            sections = new List<AutoPlaySection>(gameObject.GetComponentsInChildren<AutoPlaySection>());
            for (int i = 0; i < sections.Count; ++i)
                sections[i].initialStep = sections[i].gameObject.GetComponentInChildren<AutoPlayCommand>();

            // Walks from the second-to-last section back to the first so empty sections inherit a
            // start step down the chain. Example: with three sections where only the last has a
            // command, index 1 takes it, then index 0 takes it from index 1.
            for (int i = 0; i < sections.Count - 1; ++i)
            {
                int index = sections.Count - i - 2;

                if (sections[index].initialStep == null)
                    sections[index].initialStep = sections[index + 1].initialStep;
            }

            allSteps = new List<AutoPlayCommand>(gameObject.GetComponentsInChildren<AutoPlayCommand>());
            for (int i = 0; i < allSteps.Count; ++i)
                allSteps[i].SetOwner(this);
        }

        public bool StartAutoPlay(GameProgressionReloadPoint reloadPoint, bool _showDebugInfo)
        {
            EnsureInitialised();

            showDebugInfo = _showDebugInfo;

            for (int i = 0; i < sections.Count; ++i)
            {
                // A null reload point matches the first section; false means no section matched.
                if (reloadPoint == null || sections[i].reloadPoint == reloadPoint)
                {
                    var StartStep = sections[i].initialStep;

                    if(showDebugInfo)
                        AutoPlayManager.SetDebugText(string.Format("Starting AutoPlay from {0} {1}", reloadPoint ? reloadPoint.developerName : "[1ST_AUTOSTEP]", StartStep.name));

                    StartStep.ExternallyTrigger();
                    return true;
                }
            }

            return false;
        }

        public void TriggerNext(AutoPlayCommand stepCompleted)
        {
            // Steps not gathered here are ignored.
            if(allSteps.Contains(stepCompleted))
            {
                int index = allSteps.IndexOf(stepCompleted);
                if (index >= allSteps.Count - 1)
                {
                    DebugManager.ShowTemporaryDebugText(string.Format("AutoPlay finished at step {0} {1}", index, stepCompleted.name));
                    AutoPlayManager.TriggerNext();
                }
                else
                {
                    ++index;
                    if (showDebugInfo)
                        AutoPlayManager.SetDebugText(string.Format("#{0} {1}", index, allSteps[index].name.AddRichTextColourTag(Color.cyan)));

                    allSteps[index].ExternallyTrigger();
                }
            }
        }
    }
}
