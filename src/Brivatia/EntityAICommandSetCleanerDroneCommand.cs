/*
 * Holds one serializable command for a cleaner drone's AI: an enum picks the action, and
 * per-action fields carry its arguments, each tied to one enum value through ConditionalHide.
 * OnUserEditsCommand keeps AllowAsyncControl in step with the chosen command.
 * DebugGetAsHumanReadable builds a text label from the command name and its key argument.
 */
using System;
using UnityEngine;

namespace brivatia
{
    [Serializable]
    public class EntityAICommandSetCleanerDroneCommand : EntityAICommand
    {
        public enum eCommand
        {
            DisableBrain,
            EnableCleaningMode,
            CuriouslyFollowPlayer,
            InvestigatePOIsOnly,
            BeamMeUp,
            SetLookAtOverride,
            ClearLookAtOverride,
            PlaySequence,
            StartFidgeting,
            Freeze,
            Unfreeze,
            GoExaminePOI,
            GoCleanTarget
        }

        public eCommand command;

        [ConditionalHide("command", (int)eCommand.BeamMeUp)]
        public UnityEngine.Object beamEndLocation;

        [ConditionalHide("command", (int)eCommand.SetLookAtOverride)]
        public UnityEngine.Object lookAtTarget;

        [ConditionalHide("command", (int)eCommand.SetLookAtOverride)]
        public float lookAtTargetOnlyWhenWithinRadius = -1f;

        [ConditionalHide("command", (int)eCommand.PlaySequence)]
        public CommunicationSequence sequence;

        [ConditionalHide("command", (int)eCommand.Freeze)]
        public float overrideDefrostPeriod = 0f;

        [ConditionalHide("command", (int)eCommand.GoExaminePOI)]
        public UnityEngine.Object poiToExamine;

        [ConditionalHide("command", (int)eCommand.GoCleanTarget)]
        public UnityEngine.Object targetToClean;
        

        public override bool OnUserEditsCommand()
        {
            bool newVal = false;

            // Only these three commands set AllowAsyncControl to true; every other command sets it
            // back to false.
            if (command == eCommand.PlaySequence || command == eCommand.GoExaminePOI || command == eCommand.GoCleanTarget)
            {
                newVal = true;
            }

            // Returns true only when the flag actually changed, so an edit that keeps the same
            // kind of command reports no change.
            if (newVal != AllowAsyncControl)
            {
                AllowAsyncControl = newVal;
                return true;
            }

            return false;
        }

        public override string DebugGetAsHumanReadable()
        {
            if (command == eCommand.PlaySequence)
            {
                // The implicit bool test falls back to the text null when no sequence is assigned.
                return DebugGetAsHumanReadable(command.ToString(), sequence ? sequence.name : "null");
            }
            else if (command == eCommand.SetLookAtOverride)
            {
                // For a UnityEngine.Object, the bool test is also false once the object is
                // destroyed, so a destroyed target shows as null too.
                return DebugGetAsHumanReadable(command.ToString(), lookAtTarget ? lookAtTarget.name : "null");
            }
            else
            {
                // Every other command shows an empty argument, including commands that have their
                // own fields, such as beamEndLocation.
                return DebugGetAsHumanReadable(command.ToString(), "");
            }
        }
    }
}
