/*
 * Each frame, casts a ray from this object along its forward axis against the sediment puddles and
 * keeps the result. The gizmo draws the ray magenta on a miss, green on a hit and cyan when the
 * hit puddle is frozen. On a hit it also draws a sphere at the hit point whose radius is 5% of the
 * ray length.
 */
using Brivatia;
using UnityEngine;

namespace Brivatia
{
public class LiquidSedimentTestRaycaster : MonoBehaviour
{
   public SedimentPuddle sedimentPuddle;
   public float raycastDistance = 10;
   bool hasHit;
   private SedimentPuddle.RaycastResult result;

   // Update is called once per frame
   void Update()
   {
      var input = new SedimentPuddle.RaycastInput();
      input.origin = transform.position;
      input.direction = transform.forward;
      input.distance = raycastDistance;
      hasHit = EnvironmentalSedimentSystem.RaycastPuddles(input, out result);
   }

   private void OnDrawGizmos()
   {
      Gizmos.color = hasHit ? 
         result.isFrozen ? 
            Color.cyan : 
            Color.green : 
         Color.magenta;
      Gizmos.DrawRay(transform.position, transform.forward * raycastDistance);
      if (hasHit)
      {
         Gizmos.DrawSphere(result.hit.point, raycastDistance * 0.05f);
      }
   }
}
}
