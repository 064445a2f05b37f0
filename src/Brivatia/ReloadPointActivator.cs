/*
 * Sets up objects once for a reload point. When AppManagerSomerville allows execution under
 * executeMode and the reload point test passes, it activates activeObjects, deactivates
 * inactiveObjects and disables itself. If the test fails, it disables itself at once unless
 * monitorPlayerProgressUntilTriggered is on, in which case Update retests every frame. Start and
 * Update share DoUpdate, so the work can happen before the first Update.
 */
using UnityEngine;

namespace brivatia
{
    public class ReloadPointActivator : MonoBehaviour
    {
        public GameProgressionReloadPoint reloadPoint;

        [Header("If not triggered initially should we keep monitoring the game and trigger when player progresses this far?")]
        public bool monitorPlayerProgressUntilTriggered;

        public bool useForLaterReloadPoints = true;

        public AppManagerSomerville.eExecuteMode executeMode = AppManagerSomerville.eExecuteMode.WaitTillPlayerCreated;

        [Space]
        public GameObject[] activeObjects;
        public GameObject[] inactiveObjects;

        string currentPointName;


        void Start()
        {
            DoUpdate();
        }

        void Update()
        {
            DoUpdate();
        }

        bool DoUpdate()
        {
            // While CanExecute is false, nothing is decided and the component keeps polling,
            // whatever the monitoring flag says.
            if (AppManagerSomerville.CanExecute(executeMode))
            {
                if (ReloadPointValid())
                {
                    DoAction();
                    return true;
                }
                else if (!monitorPlayerProgressUntilTriggered)
                {
                    // Stopping here means a later change of reload point is never seen by this
                    // instance.
                    enabled = false;

                    if (HelperEditorSettings.DebugLogGameLogic)
                    {
                        DebugManager.PostMessage(string.Format("ReloadPointActivator {0} not required disabling", UnityUtils.AddRichTextColourTag(name, Color.red)));
                    }
                }
            }

            return false;
        }

        void DoAction()
        {
            var activeCount = activeObjects.Length;
            for (var i = 0; i < activeCount; i++)
            {
                var go = activeObjects[i];
                // The editor object comment is only updated when EnsureActive returns true.
                if (Utils.EnsureActive(go, true))
                {
                    HelperEditorSettings.UpdateObjectComments_ObjectEnabled(gameObject, go, true);
                }
            }

            activeCount = inactiveObjects.Length;
            for (var i = 0; i < activeCount; i++)
            {
                var go = inactiveObjects[i];
                if (Utils.EnsureActive(go, false))
                {
                    HelperEditorSettings.UpdateObjectComments_ObjectEnabled(gameObject, go, false);
                }
            }

            if (HelperEditorSettings.DebugLogGameLogic)
            {
                DebugManager.PostMessage(string.Format("ReloadPointActivator {0} work completed", name));
            }

            // Disabling after the work stops Update, so the action runs at most once per enable.
            enabled = false;
        }

        public bool ReloadPointValid()
        {
            // When useForLaterReloadPoints is on, the result comes from IsPastReloadPoint. When it
            // is off, only an active reload point whose name equals reloadPoint.developerName
            // passes.
            if (useForLaterReloadPoints)
            {
                return AppManagerSomerville.singleton.IsPastReloadPoint(reloadPoint);
            }
            else
            {
                return AppManagerSomerville.singleton.GetActiveReloadPointName() == reloadPoint.developerName;
            }
        }
    }
}
