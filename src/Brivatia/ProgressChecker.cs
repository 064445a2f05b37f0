using UnityEngine;

namespace brivatia
{
    public class ProgressChecker : MonoBehaviour 
    {
        //Checks to see if the players progress is at a certain point
        //  IT WILL NOT WORK OUTSIDE OF GAME. Only intended for in-game switching recall/remember work within the target level.

        public GameProgressionMarker progress;
        public GameObject target;

        public enum eTest
        {
            None,
            ProgressExists,
            ProgressNotDone,
        }
        public eTest test = eTest.ProgressExists;

        public enum eAction
        {
            None,
            IsActive,
            IsNotActive
        }
        public eAction action = eAction.IsActive;

        /// <summary>
        /// Runs every frame, so the target follows progress changes while the level is live.
        /// </summary>
        void Update()
        {
            if (!target)
                return;

            // The target is left untouched until the game reports it is ready.
            if (!AppManagerSomerville.IsGameReady)
                return;

            bool isProgressPreZone = AppManagerSomerville.singleton.gameStatus.CheckGameProgress(progress);

            // With eTest.None this is always false, so the test counts as not passed.
            bool showComponent = (test == eTest.ProgressExists && isProgressPreZone) || (test == eTest.ProgressNotDone && !isProgressPreZone);
           
            if (action == eAction.IsNotActive)
                showComponent = !showComponent;
            Utils.EnsureActive(target, showComponent);
           
        }
    }
}
