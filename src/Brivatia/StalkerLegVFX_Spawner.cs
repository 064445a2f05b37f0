/*
 * On each foot-down event from the StalkerLeg2 on this object, asks the assigned
 * StalkerLegVFX_Script to emit. At start, hands it this object's SmoothVelocity as its speed
 * source; foot-up events are subscribed but ignored.
 */
using UnityEngine;

namespace Brivatia
{
    public class StalkerLegVFX_Spawner : MonoBehaviour
    {
        public StalkerLegVFX_Script stalkerLeg_VFX;
        StalkerLeg2 leg;

        void Start()
        {
            leg = GetComponent<StalkerLeg2>();
            if (stalkerLeg_VFX)
            {
                stalkerLeg_VFX.stalkerDirection = GetComponent<SmoothVelocity>();
            }
            leg.footDownEvent += DownListener;
            leg.footUpEvent += UpListener;
            
        }

        void DownListener(StalkerFootInfo footInfo)
        {
            if (stalkerLeg_VFX)
            {
                stalkerLeg_VFX.EmitLeg();
            }
        }

        void UpListener(StalkerFootInfo footInfo)
        {

        }
    }
}
