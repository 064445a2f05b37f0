/*
 * Forwards received values to a WoundRopeHelper, which is found during validation on this object
 * or its children when unset. Returns true only when one is assigned.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorReceiverRopeCrank : SceneCommunicatorReceiver
    {
        public WoundRopeHelper item;

        protected override void DoValidate()
        {
            base.DoValidate();
            if(item == null)
            {
                WoundRopeHelper found = GetComponentInChildren<WoundRopeHelper>();
                if(found)
                {
                    item = found;
                }
            }
        }

        public override bool OnReceive(float data)
        {
			if(item)
			{
                item.OnReceivedData(data);
                return true;
            }
            return false;
        }
    }
}
