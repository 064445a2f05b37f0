/*
 * Passes each received value to a CharacterItemInteractionBase, reporting delivery only when one
 * is assigned.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorReceiverInteractionItem : SceneCommunicatorReceiver
    {
        public CharacterItemInteractionBase characterItemInteraction;

        public override bool OnReceive(float data)
        {
			if(characterItemInteraction)
			{
                characterItemInteraction.OnReceivedData(data);
                return true;
            }
            return false;
        }
    }
}
