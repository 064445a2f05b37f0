/*
 * Moves objectToReparent under one parent while the received value is inside activationRange and,
 * if enabled, under another parent when it is outside.
 */
using UnityEngine;

namespace brivatia
{
    public class ReceiverReparent : SceneCommunicatorReceiver
    {
        [Space]
        public Transform objectToReparent;
        [Space]
        public MinMax activationRange = new MinMax(1, 1);
        [Space]
        public Transform parentWhenInRange;
        public bool reparentWhenOutOfRange;
        [ConditionalHide(nameof(reparentWhenOutOfRange))]
        public Transform parentWhenOutOfRange;

        public override bool OnReceive(float data)
        {
            // A disabled component returns false and changes nothing. Assigning Transform.parent
            // keeps the world position, and a parent is only assigned when it differs.
            if (!isActiveAndEnabled)
            {
                return false;
            }
            
            if (activationRange.Contains(data))
            {
                if (objectToReparent.parent != parentWhenInRange)
                {
                    objectToReparent.parent = parentWhenInRange;
                }
            }
            else if(reparentWhenOutOfRange)
            {
                if (objectToReparent.parent != parentWhenOutOfRange)
                {
                    objectToReparent.parent = parentWhenOutOfRange;
                }
            }
            return true;
        }
        
  
    }
}
