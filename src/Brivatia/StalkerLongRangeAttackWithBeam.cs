/*
 * Adds a beam mesh stretched between the attack's start and its aimed end. After the base state
 * update, during PrepareAttack and Attacking, it positions, rotates and z-scales fitBetweenPoints
 * along that line, growing it over the pre-attack when scaleBeamDuringPreAttack is set.
 */
using UnityEngine;

namespace brivatia
{
   
    public class StalkerLongRangeAttackWithBeam : StalkerLongRangeAttack
    {
        [Space]
        [Header("Do you want a mesh etc scaled z/rotated/positioned between the start and end - ideal for a beam cone")]
        public Transform fitBetweenPoints;
 
        [Header("Raise the Beam off the floor?")]
        public Vector3 endPointOffset = new Vector3(0, 1.0f, 0);
        public bool scaleBeamDuringPreAttack = true;

        protected override void DoUpdate(float elapsed) {

            base.DoUpdate(elapsed);
            
            // are we trying to fit a mesh; cone etc between the start and end points?
            if (currentState == eState.PrepareAttack || currentState == eState.Attacking)
            {
                OrientMeshTwixtStartAndEndPoint();
            }
        }

        private void OrientMeshTwixtStartAndEndPoint()
        {
            if (!fitBetweenPoints) return;

            float scalar = 1.0f;
            if (scaleBeamDuringPreAttack && currentState == eState.PrepareAttack)
            {
                // The fraction of the pre-attack that has passed: 1 second into a 2-second
                // pre-attack gives 0.5, a beam half its full length.
                scalar = Mathf.Clamp(stateTimer / preAttackPeriod, 0.0f, 1.0f);
            }
            
            var attackStartPos = LiveStartPosition;
            var forwardProject =( (EndPosition + endPointOffset) - attackStartPos);
            
            var lookDownProjectionRot = Quaternion.LookRotation(forwardProject.normalized, Vector3.up);

            // Centre of the scaled segment; for a unit-length mesh centred on its pivot, this
            // keeps the near end at the start point.
            fitBetweenPoints.position = forwardProject * ( 0.5f * scalar) + attackStartPos;
            fitBetweenPoints.rotation = lookDownProjectionRot;
            var xzDist = forwardProject.magnitude;
            fitBetweenPoints.localScale = new Vector3(1, 1, xzDist * scalar);
        }
    }
}
