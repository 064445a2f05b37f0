/*
 * A condition that passes when the council communication state is, or is not, one of the listed
 * states.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_CouncilState : LogicCommand_Condition
    {
        public enum eConditionType
        {
            IsInState,
            IsNotInState
        }

        public CouncilCommunicationStates communicationStates;
        public List<CommunicationStatesBase.State> stateList = new List<CommunicationStatesBase.State>();

        public eConditionType conditionType;

        public override bool DoneExecuting()
        {
            // With no states component, or with an empty list, the condition passes whichever
            // condition type is chosen.
            if (!communicationStates || stateList == null || stateList.Count == 0)
            {
                return true;
            }

            bool isInList = false;
            // Duplicates in the list make no difference, because one match is enough.
            foreach (var state in stateList)
            {
                if (state == communicationStates.CurrentState)
                {
                    isInList = true;
                }
            }

            if (conditionType == eConditionType.IsInState)
            {
                return isInList;
            }
            else
            {
                return !isInList;
            }
        }
    }
}
