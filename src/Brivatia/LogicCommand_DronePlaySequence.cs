/*
 * Makes a drone play a communication sequence by forcing it onto the drone's communication states.
 * The first poll that can resolve the drone sets the forced state and sequence, marks the command
 * as triggered and returns false. Later polls only report completion. In TriggerSequence style the
 * next poll finishes. The waiting style finishes once the forced sequence has been cleared and the
 * drone is idle, or when no communication component was found.
 */
using UnityEngine;

namespace brivatia {
    public class LogicCommand_DronePlaySequence : LogicCommand_Action
    {
        public enum eStyle
        {
            TriggerSequence = 0,
            TriggerSequenceAndWaitTillFinished
        }
        
        public Object drone;
        public CommunicationSequence sequence;
        public eStyle style;

        private EntityBase droneEntity;
        private DroneCommunicationStates droneComms;
        private bool hasBeenTriggered;

        public override bool DoneExecuting()
        {
            if (hasBeenTriggered)
            {
                return (((style != eStyle.TriggerSequenceAndWaitTillFinished)) ||
                        ((droneComms == null) || ((droneComms.ForceSequence == null) && (droneComms.IsIdle()))));
            }

            // Resolution is retried on every poll until the drone entity is found, and the command
            // keeps waiting until then.
            if (droneEntity == false)
            {
                droneEntity = ReferencingUtils
                    .ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(drone);

                if (droneEntity == false)
                {
                    return false;
                }

                droneComms = droneEntity.gameObject.GetComponentInChildren<DroneCommunicationStates>();
            }

            if (droneComms)
            {
                // force state to asking question, to force the sequence to go through
                droneComms.ForceOverrideState = CommunicationStatesBase.State.Asking_Question;
                droneComms.ForceSequence = sequence;
            }
            hasBeenTriggered = true;

            return false;
        }

        public override string DebugTextInfo()
        {
            if (!drone || !sequence)
            {
                // Shown in red so that empty fields stand out in the debug view.
                return "<color=red>FIELDS CAN'T BE EMPTY</color>";
            }

            return $"{drone.name.AddRichTextColourTag(Color.yellow)} {(style == eStyle.TriggerSequence ? "trigger" : "play")} {sequence.name.AddRichTextColourTag(Color.cyan)}";
        }
    }
}
