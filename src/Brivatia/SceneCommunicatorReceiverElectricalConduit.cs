/*
 * Forwards received values to an ElectricalConduit, which is filled in during validation from this
 * object or its children when left empty. Delivery reports true only when one is set.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorReceiverElectricalConduit : SceneCommunicatorReceiver
    {
        public ElectricalConduit item;

        protected override void DoValidate()
        {
            base.DoValidate();
            if(item == null)
            {
                ElectricalConduit found = GetComponentInChildren<ElectricalConduit>();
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
