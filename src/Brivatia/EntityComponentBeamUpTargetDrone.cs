/*
 * Reports the drone as detected when the line-of-sight detector sees a point offset by
 * detectPointOffset from the owner's world position.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
    public class EntityComponentBeamUpTargetDrone : EntityComponentBeamUpTarget
    {
       public Vector3 detectPointOffset = new Vector3(0f,0.25f,0);
       
       public override bool AmIDetected(LOSDetector detector)
       {
          Vector3 detectedPosition;
          if (detector.IsDetected(owner.WorldPosition+detectPointOffset, out detectedPosition))
          {
             return true;
          }

          return false;
       }
    }
}
