/*
 * Makes one change to the current player's damage level on the first frame the game is ready, then
 * disables itself.
 */
using UnityEngine;

namespace brivatia
{
    public class SetPlayerDamage : MonoBehaviour
    {
        public eAction action;

        void Update()
        {
            if (AppManagerSomerville.IsGameReady)
            {
                switch (action)
                {
                    case eAction.ApplyHitDamage:
                        // Adds one level, so level 2 becomes 3. No clamp to playerDamageLimit is
                        // applied here.
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerDamageCurrentLevel += 1;
                        break;

                    case eAction.KillPlayer:
                        // Jumps straight to the limit; with a limit of 5, the level becomes 5.
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerDamageCurrentLevel =
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerDamageLimit;
                        break;

                    case eAction.ClearAllDamage:
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerDamageCurrentLevel = 0;
                        break;
                }

                // It disables itself after one use, so re-enabling the component applies the
                // action again.
                enabled = false;
            }
        }

        public enum eAction
        {
            ApplyHitDamage,
            KillPlayer,
            ClearAllDamage
        }
    }
}
