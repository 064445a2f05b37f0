/*
 * Acts as a fixed, inexhaustible sediment blob: it registers in the manager's source list, reports
 * a constant radius, ignores volume loss and resizing, and tests containment and overlap against
 * its zone instead of a sphere.
 */
using UnityEngine;

namespace brivatia
{
    public class LaserTargetSedimentSource : LaserTargetSediment
    {
        public override bool DoRegister(bool register)
        {
            return LaserTargetSedimentManager.RegisterSedimentSource(this, register);
        }

        public override float GetRadius()
        {
            // This fixed value is what connection and encapsulation tests use as this blob's
            // radius.
            return 3f;
        }

        protected override void LoseSediment(float rate, LaserTargetSediment leecher)
        {
            
        }

        public override void SetRadius(float newRadius, bool overrideTargetRadius = true)
        {
            
        }

        public override bool Contains(Vector3 point)
        {
            return boundingZone.IsInside(point);
        }

        protected override bool Overlaps(LaserTargetSediment target)
        {
            return target.Contains(boundingZone.GetClosestPoint(target.transform.position));
        }
    }
}
