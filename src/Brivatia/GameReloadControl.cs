/*
 * Waits until the game and main player are ready, then acts once on reloadPoint by its
 * developerName. It either makes that point active and saves progress under its name, or asks the
 * app manager to restart from it. Then it disables itself.
 */
using UnityEngine;

namespace brivatia
{
    public class GameReloadControl : MonoBehaviour
    {
        public GameProgressionReloadPoint reloadPoint;

        public eStyle style = eStyle.DoReloadNow;

        void Update ()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (reloadPoint)
                {
                    switch (style)
                    {
                        case eStyle.SetActiveReloadPointAndSaveCurrentGameProgress:
                            {
                                // The point is made active before the save call that uses the same
                                // name.
                                AppManagerSomerville.singleton.SetActiveReloadPoint (reloadPoint.developerName);
                                AppManagerSomerville.singleton.platformManager.GetSaveManager ().OnSaveCurrentProgress (reloadPoint.developerName);
                            }

                            break;
                        case eStyle.DoReloadNow:
                            {
                                AppManagerSomerville.singleton.RequestRestartGameFromReloadPoint (reloadPoint.developerName);
                            }

                            break;
                    }
                }

                // The component disables itself even when reloadPoint is unset, so a missing
                // reference is not retried on later frames.
                enabled = false;
            }
        }

        public enum eStyle
        {
            SetActiveReloadPointAndSaveCurrentGameProgress,
            DoReloadNow
        }
    }
}
