/*
 * When configureLimits is set, applies new limit settings to a hinge joint in one poll, then hands
 * over to the base action.
 */
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ConfigureHingeJoint : LogicCommand_Action
    {
        public HingeJoint hingeJoint;

        public bool configureLimits;
        public bool limitsEnabled = true;
        public float limitsMin;
        public float limitsMax;
    
        public override bool DoneExecuting()
        {
            if (hingeJoint && configureLimits)
            {
                hingeJoint.useLimits = limitsEnabled;
                
                // JointLimits is a struct, so it has to be copied, edited and assigned back before
                // the joint sees the change.
                JointLimits newLimits = hingeJoint.limits;
                newLimits.min = limitsMin;
                newLimits.max = limitsMax;
				
                hingeJoint.limits = newLimits;
            }
            return base.DoneExecuting();
        }
    }
}
