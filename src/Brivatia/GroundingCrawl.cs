/*
 * Pins a full-body biped IK rig's hands and feet to the ground while crawling. Each frame a caller
 * feeds UpdateCrawlGrounder a target weight and pitch, which moves the shared blend weight toward
 * the target. SetIKSolver then, while that weight is above zero, pitches the hips, clears effector
 * targets and bend constraints, and raycasts below each limb to place its effector. OnClear zeroes
 * every effector weight. The FullBodyBipedIK is fetched in Start, so SetIKSolver and OnClear rely
 * on Start having run.
 */
using UnityEngine;

using RootMotion.FinalIK;

namespace brivatia
{
#region DemoPoseGroundingIK
    public class GroundingCrawl : MonoBehaviour
    {
        #region Vars
        [Header("Layers")]
        public LayerMask layers;

        [Header("Foot Grounding IK")]
        public float maxHeightForFootGrounderIk = 0.25f;
        public float targetFootOffsetFromGround = 0.1f;
        /// <summary>
        /// The ray starts this far from the foot, and its y is added to the ray length so the ray
        /// still reaches maxHeight below the foot; with (0,1,0) and 0.25 the ray starts 1 above and
        /// is 1.25 long.
        /// </summary>
        public Vector3 rayCastOffsetAboveFoot = new Vector3(0, 1, 0);

        [Header("Hand Grounding IK")]
        public float maxHeightForHandGrounderIk = 0.25f;
        public float targetHandOffsetFromGround = 0.1f;
        public Vector3 rayCastOffsetAboveHand = new Vector3(0, 1, 0);

        public float TargetGrounderIKWeight { get; set; } = 0f;
        public float SmoothedFloorPitch { get; set; } = 0;

        [Header("Blend Rates")]
        public float grounderOnRate = 4.0f;  // how fast IK weight blends to 1
        public float grounderOffRate = 4.0f; // how fast IK weight blends to 0
        
        /// <summary>
        /// Blend weight written to all four grounded effectors; UpdateCrawlGrounder moves it toward
        /// the target by at most rate times elapsed per call.
        /// </summary>
        float currentGrounderIKWeight = 0f;
        GameObject hips;
        FullBodyBipedIK fullBodyBipedIK;
        #endregion

        #region Override Functions
        void Start()
        {
            fullBodyBipedIK = GetComponent<FullBodyBipedIK>();
        }
        #endregion

        #region Public Functions
        public GameObject getHips(BipedSkeletonRuntimeInstance instance)
        {
            if (hips == null)
            {
                hips = instance.GetBone(BipedSkeletonDefinition.eBone.Hips, false);
            }
            return hips;
        }

        public void UpdateCrawlGrounder(float elapsed,  float targetWeight, float pitch = 0)
        {
            TargetGrounderIKWeight = targetWeight;
            SmoothedFloorPitch = pitch;
            // A rising weight uses the on rate, and a falling or equal one uses the off rate; from
            // 0 toward 1 at rate 4 with elapsed 0.05 it gains 0.2 per call and reaches 1 after
            // five calls.
            float rate = currentGrounderIKWeight < TargetGrounderIKWeight ? grounderOnRate : grounderOffRate;
            currentGrounderIKWeight = Mathf.MoveTowards(currentGrounderIKWeight, TargetGrounderIKWeight, rate * elapsed);
        }

        public void SetIKSolver(BipedSkeletonRuntimeInstance instance)
        {
            if (currentGrounderIKWeight > 0)
            { 
                // The pitch is added on top of the hips' current local rotation, so it stacks on
                // whatever the bone already holds when this runs; a zero pitch skips it.
                if (Mathf.Abs(SmoothedFloorPitch) > 0 && getHips(instance) != null)
                { 
                    hips.transform.Rotate(new Vector3(SmoothedFloorPitch, 0f, 0f), Space.Self);
                }

                // With targets cleared, the positions written by SetChain are what the effectors
                // use.
                foreach (IKEffector ef in fullBodyBipedIK.solver.effectors)
                {
                    ef.target = null; //remove any automation of target transform
                }

                // All four limbs lose their bend constraints so elbows and knees bend freely
                // toward the grounded points.
                fullBodyBipedIK.solver.leftArmChain.bendConstraint.weight = 0f;
                fullBodyBipedIK.solver.rightArmChain.bendConstraint.weight = 0f;
                fullBodyBipedIK.solver.leftLegChain.bendConstraint.weight = 0f;
                fullBodyBipedIK.solver.rightLegChain.bendConstraint.weight = 0.0f;


                SetChain(fullBodyBipedIK.solver.leftHandEffector, fullBodyBipedIK.references.leftHand.transform, rayCastOffsetAboveHand, maxHeightForHandGrounderIk, targetHandOffsetFromGround);
                SetChain(fullBodyBipedIK.solver.rightHandEffector, fullBodyBipedIK.references.rightHand.transform, rayCastOffsetAboveHand, maxHeightForHandGrounderIk, targetHandOffsetFromGround);

                SetChain(fullBodyBipedIK.solver.leftFootEffector, fullBodyBipedIK.references.leftFoot.transform, rayCastOffsetAboveFoot, maxHeightForFootGrounderIk, targetFootOffsetFromGround);
                SetChain(fullBodyBipedIK.solver.rightFootEffector, fullBodyBipedIK.references.rightFoot.transform, rayCastOffsetAboveFoot, maxHeightForFootGrounderIk, targetFootOffsetFromGround);
            }
        }
        
        public void OnClear()
        {
            foreach (IKEffector ef in fullBodyBipedIK.solver.effectors)
            {
                ef.positionWeight = 0;
                ef.rotationWeight = 0;
            } 
        }
        #endregion
        #region Private Functions
        /// <summary>
        /// Puts one effector on the ground under a limb bone when ground is near enough, otherwise
        /// on the bone itself, and copies the bone's rotation. Example: foot at y 0.3, ray from 1.3
        /// straight down, hit at y 0.1: distance 0.2 is within 0.25, so the effector goes to y 0.2.
        /// </summary>
        void SetChain(IKEffector effector, Transform target, Vector3 offsetRayOrigin, float maxHeight, float offsetTarget)
        {
            Vector3 targetPosition = target.position;
            RaycastHit hit;
            if (Physics.Raycast(targetPosition + offsetRayOrigin, Vector3.down, out hit, maxHeight + offsetRayOrigin.y, layers))
            {
                Vector3 delta = hit.point - targetPosition;
                // The distance is measured in 3D from the bone, so hits above the bone also pass
                // if they lie within maxHeight of it.
                if (delta.magnitude <= maxHeight)
                {
                    targetPosition = hit.point;
                    targetPosition.y += offsetTarget;
                }
            }
            effector.position = targetPosition;
            effector.rotation = target.rotation;
            effector.positionWeight = currentGrounderIKWeight;
            effector.rotationWeight = currentGrounderIKWeight;
        }
        #endregion
    }
#endregion
} // namespace brivatia
