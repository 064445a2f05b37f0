/*
 * Forwards each received value to an AnimationControllerSimple, reporting delivery only when one
 * is assigned.
 */
using UnityEngine;

namespace brivatia
{
    public class SceneCommunicatorReceiverAnimationController : SceneCommunicatorReceiver
    {
        public AnimationControllerSimple animationControllerSimple;

        public override bool OnReceive(float data)
        {
			if(animationControllerSimple)
			{
                animationControllerSimple.OnReceive(data);
                return true;
            }
            return false;
        }
    }
}
