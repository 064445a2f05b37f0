/*
 * Serializable command data that tells a dog entity's AI what to do. The command field picks the
 * action, and each ConditionalHide attribute ties one extra field to a single command value, so
 * only the fields for the chosen action carry meaning. Nested enums list the options for bespoke
 * performances, override animation modes, sit actions and follow style. The debug override builds
 * readable text from the command, and adds a sub-type only for bespoke performances.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
    [System.Serializable]
    public class EntityAICommandSetDogCommand : EntityAICommand
    {

        /// <summary>
        /// Unity stores enums by their numeric value, so reordering eCommand members changes which
        /// action existing saved commands refer to and which extra fields the ConditionalHide
        /// attributes show.
        /// </summary>
        public eCommand command;

        [ConditionalHide("command", (int)eCommand.PlayFetch)]
        public Object optionalItemToFetch;

        [ConditionalHide("command", (int)eCommand.SetOwner)]
        public Object newOwner;

        // legacy bespoke performance stuff
        public enum eBespokePerformance
        {
            JumpUpWantingSomething,
            StepAsideLeft,
            BounceAround,
            PadAround,
            HaveAWee,
            SniffAtFloor,
            BarkAggresive,
            HeavyPanting,
            BarkWantingSomething,
            StepForwardAndBack,
            LookAround,
            /// <summary>
            /// Marks that no performance has been picked yet; as the last member it takes the value
            /// 11, so adding members before it changes that number.
            /// </summary>
            None, // no performance chosen yet
        };

        [ConditionalHide("command", (int)eCommand.BespokePerformance)]
        public eBespokePerformance performance;

        [ConditionalHide("command", (int)eCommand.BespokePerformance)]
        public Object optionalPerformanceLocation;

        // anim mode stuff
        public enum eOverrideAnimationMode
        {
            None,
            Sniffing,

            Excited,
            Scared,
        }

        [ConditionalHide("command", (int)eCommand.SelectOverrideAnimationMode)]
        public eOverrideAnimationMode overrideMode;

        [ConditionalHide("command", (int)eCommand.SelectOverrideAnimationMode)]
        public float overrideOnlyForPeriod;

        // sit stuff
        public enum eSitCommand
        {
            MakeDogSit,
            MakeDogStand,
            DisableSittingMode,
            EnableSittingMode,
        }

        [ConditionalHide("command", (int)eCommand.SitAction)]
        public eSitCommand sitCommand;


        // follow mode
        public enum eFollowStyle
        {
            InLargeOutsideSpace,
            InTightInsideSpace,
        }

        [ConditionalHide("command", (int)eCommand.FollowOwner)]
        public eFollowStyle followStyle;


        #region Debug

        public override string DebugGetAsHumanReadable()
        {
            string commandType = command.ToString();
            // Only a bespoke performance adds its performance name, e.g. "BespokePerformance" with
            // "SniffAtFloor"; every other command passes an empty sub-type to the base formatter.
            string subType = command == eCommand.BespokePerformance ? performance.ToString() : "";
            return DebugGetAsHumanReadable(commandType, subType);
        }

        #endregion

        public enum eCommand
        {
            DisableBrain,
            GoToOwner,
            PlayFetch,
            FollowOwner,
            SetOwner,
            BespokePerformance,
            SitAction,
            SelectOverrideAnimationMode,
        }
    }
}
