/*
 * Sends the drone to the destination's position as read at this moment, and completes at once
 * without waiting for arrival.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ProtoDrone_Goto : LogicCommand_Action
    {
        public ProtoDroneCommunication protoDrone;
        public Transform destination;

        public override bool DoneExecuting()
        {
            // Passes a Vector3 copy, so later moves of the destination are not followed.
            protoDrone.Goto(destination.position);
            return true;
        }

        public override string DebugTextInfo()
        {
            if (!protoDrone || !destination) return "<color=red>FIELDS CAN'T BE EMPTY</color>";

            return $"{protoDrone.name} go to {destination.name}";
        }
    }
}
