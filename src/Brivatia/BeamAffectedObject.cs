/*
 * Computes, every frame, how strongly this object sits inside a beam generator's cone as a 0–1
 * beamEffectFactor, which subclasses read after calling base.Update. The cone is widened by the
 * two offsets and limited by maxRaycastDistance. Inside it, a raycast from the generator checks
 * whether the view is blocked. The factor ramps from 0 at the outer limit to 1 at the inner limit.
 */
using UnityEngine;

namespace Brivatia
{
    public class BeamAffectedObject : MonoBehaviour
    {
        public BeamMeshGenerator beamGenerator;

        [Min(0)]
        public float angleUpperLimitOffset = 0;
        [Min(0)]
        public float angleLowerLimitOffset = 0;
        public float maxRaycastDistance = 50;

        public LayerMask raycastLayerMask;
        
        public float beamEffectFactor = 0;
        
        protected virtual void Update()
        {
            if (beamGenerator == null)
                return;
            
            // These are full cone angles and are halved below to compare with the off-axis angle.
            // Example: angle 30 with offsets 10 and 10 gives max 40 and min 20, so a target 15°
            // off axis gets 0.5. With both offsets at 0 the limits match and the factor is 1.
            var maxAngle= beamGenerator.angle + angleUpperLimitOffset;
            var minAngle = beamGenerator.angle - angleLowerLimitOffset;

            var vectorToTarget = transform.position - beamGenerator.transform.position;
            var angleToTarget = Vector3.Angle(vectorToTarget.normalized, beamGenerator.transform.forward);

            if (Mathf.Abs(angleToTarget) < maxAngle * 0.5f && 
                Vector3.Distance(transform.position, beamGenerator.transform.position) < maxRaycastDistance)
            {
                if (Physics.Raycast(beamGenerator.transform.position, vectorToTarget.normalized, out var hit, maxRaycastDistance, raycastLayerMask.value))
                {
                    // The ray must hit this exact transform. A collider on a child or on any other
                    // object counts as blocked and zeroes the factor.
                    if (hit.collider.transform == this.transform)
                    {
                        beamEffectFactor = minAngle == maxAngle ? 1 : Mathf.InverseLerp(maxAngle * 0.5f, minAngle * 0.5f, angleToTarget);
                        Debug.DrawLine(transform.position, beamGenerator.transform.position, Color.Lerp(Color.red, Color.green, beamEffectFactor));
                    }
                    else
                    {
                        Debug.DrawLine(transform.position, beamGenerator.transform.position, Color.red);
                        beamEffectFactor = 0;
                    }
                }
                else
                {
                    Debug.DrawLine(transform.position, beamGenerator.transform.position, Color.Lerp(Color.red, Color.green, beamEffectFactor));
                    beamEffectFactor = minAngle == maxAngle ? 1 : Mathf.InverseLerp(maxAngle * 0.5f, minAngle * 0.5f, angleToTarget);
                }
            }
            else
            {
                beamEffectFactor = 0;
                return;
            }
            
            
        }
    }
}
