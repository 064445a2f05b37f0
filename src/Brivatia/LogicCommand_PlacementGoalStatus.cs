/*
 * Waits on whether a placement goal is in use, optionally by a specific user. DoneExecuting
 * resolves placementGoal and target once each and retries while they stay null. Resolved maps the
 * four modes onto IsInUse and GetUser.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_PlacementGoalStatus : LogicCommand_Condition
    {
        PlacementGoal _placementGoal;
        PlacementGoalUser targetUser;

        public enum UseMode
        {
            InUse = 0,
            NotUsed = 1,
            InUseBy = 10,
            NotUsedBy = 11
        }

        public Object placementGoal;
        public UseMode useMode;

        /// <summary>
        /// InUseBy and NotUsedBy have values 10 and 11, above the threshold of 5, while InUse and
        /// NotUsed are 0 and 1.
        /// </summary>
        [ConditionalHide("useMode", ConditionalHideAttribute.Comparer.GreaterThan, 5)]
        public Object target;

        public override bool DoneExecuting()
        {
            if (_placementGoal == null) _placementGoal = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<PlacementGoal>(placementGoal);
            // The user is resolved in every mode, though only the By modes read it.
            if (targetUser == null) targetUser = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<PlacementGoalUser>(target);


            return Resolved();
        }

        bool Resolved()
        {
            switch (useMode)
            {
                case UseMode.InUse: return _placementGoal && _placementGoal.IsInUse;
                // An unresolved goal counts as not used, so NotUsed and NotUsedBy return true
                // while it is missing.
                case UseMode.NotUsed: return _placementGoal == null || !_placementGoal.IsInUse;
                case UseMode.InUseBy: return _placementGoal && _placementGoal.GetUser() == targetUser;
                case UseMode.NotUsedBy: return _placementGoal == null || _placementGoal.GetUser() != targetUser;
                default: return false;
            }
        }

        public override string DebugTextInfo()
        {
            string description = "Wait for ";

            // Two switches build the sentence: the By modes prefix the user name, and the plain
            // modes append the usage phrase.
            switch (useMode)
            {
                case UseMode.InUseBy:
                    description += "<color=yellow>" + target.name + "</color> to be placed on ";
                    break;
                case UseMode.NotUsedBy:
                    description += "<color=yellow>" + target.name + "</color> to be detached from ";
                    break;
            }


            description += "<color=yellow>" + placementGoal.name + "</color>";

            switch (useMode)
            {
                case UseMode.InUse:
                    description += " to be used";
                    break;
                case UseMode.NotUsed:
                    description += " to stop being used";
                    break;
            }

            return description;
        }
    }
}
