/*
 * Settings read by SoakTestManager. eState lists the manager's outer states. eStyle chooses what
 * GameInProgress does: end the game and load the next point, kill the player, or stream through
 * the points in-game. The two periods are seconds compared against each state's timer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Core/SoakTestData")]
    public class SoakTestData : MonoBehaviour
    {
        public enum eState
        {
            None,
            SoakTestNotEnabled,
            InFrontEnd,
            WaitingForGameReady,
            GameInProgress,
            ExitGameToFrontEnd,
            PlayerKilled,
            EndSoakTest,
        }
        public enum eStyle
        {
            None = 0,
            SoakTestReloadPoints,
            SoakTestRepeatedDeathReloading, 
            SoakTestQuickStreamThroughLevels,
        }
        public eStyle soakTestStyle = eStyle.SoakTestReloadPoints;
        public bool waitForFrontEndVisible = true;
        public bool waitForGameVisible = true;

        public float inFrontEndPeriod = 2.0f;
        public float inGamePeriod = 2.0f;

        [Header("Use these reload points when SoakTestReloadPoints")]
        public List<GameProgressionReloadPoint> reloadPointsToUse;
        
    }
}
