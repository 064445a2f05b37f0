/*
 * Links a drone spawned by a BaseSpawner to a PowerSequencePrototype, so the drone can be sent to
 * a position and made to show a message as a sequence of powers. Message sequences are read from
 * the ProtoDroneCouncil manager each time one is played.
 */
using UnityEngine;

namespace brivatia
{
    public class ProtoDroneCommunication : MonoBehaviour
    {
        public ProtoDroneCouncil manager;

        public PowerSequencePrototype powerSequence;

        public BaseSpawner droneSpawner;
        private EntityBase drone;
        private EntityComponentRollingMover rollingMover;

        public void Goto(Vector3 position)
        {
            // The drone and its rolling mover are looked up on the first Goto and cached for later
            // calls.
            if (!drone)
            {
                drone = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(droneSpawner);
                rollingMover = drone.GetEntityComponent<EntityComponentRollingMover>();
            }

            // The same position is given for each position argument.
            rollingMover.SetTargetAndSubTarget(true, position, position, position, 0f, false);
        }
        public void PlaySequence(ProtoDroneCouncil.Message sequence)
        {
            switch (sequence)
            {
                case ProtoDroneCouncil.Message.Greetings:
                    powerSequence.powerSequence = manager.greetingSequence.ToArray();
                    break;
                case ProtoDroneCouncil.Message.Help:
                    powerSequence.powerSequence = manager.helpSequence.ToArray();
                    break;
                case ProtoDroneCouncil.Message.Together:
                    powerSequence.powerSequence = manager.togetherSequence.ToArray();
                    break;
                case ProtoDroneCouncil.Message.None:
                default:
                    // None and unknown messages play an empty sequence, which shows no power and
                    // ends after one tick.
                    powerSequence.powerSequence = new PowerSequencePrototype.Power[0];
                    break;
            }

            // Play restarts from the first entry, so a new message interrupts any sequence already
            // running.
            powerSequence.Play();
        }
    }
}
