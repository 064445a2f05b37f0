/*
 * Kills the current player through the game status whenever it is polled and reports itself done
 * in the same poll.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_KillPlayerCharacter : LogicCommand_Action
    {
        public override bool DoneExecuting()
        {
            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
            return true;
        }

        public override string DebugTextInfo()
        {
            return "Kill the player character.";
        }
    }
}
