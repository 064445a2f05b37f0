/*
 * Lets a two-bone IK leg reach past its real length. The solver aims at a hidden proxy clamped
 * within reach, then the foot is moved onto the real target and the knee is re-placed. Before each
 * solve the bones' local positions are restored. After it, StretchFoot and then ScaleLeg run, in
 * subscription order.
 */
using RootMotion.FinalIK;
using UnityEngine;
using UnityEngine.Serialization;

namespace Brivatia
{
    [DefaultExecutionOrder(9996)]
    public class TrigonometricIKStalker : MonoBehaviour
    {
        [Range(0, 1)]
        public float maxReach = 1;
        public float scale = 1;
        
        private TrigonometricIK joint;
        private Transform sourceTarget;
        private Transform target;
        private float upperLength;
        private float lowerLength;
        private float bonesDistance;
        
        private Vector3 initialKneePosition;
        private Vector3 initialFootPosition;

        
        
        private void Start()
        {
            joint = GetComponent<TrigonometricIK>();

            if (joint.solver.bone1 == null || joint.solver.bone2 == null || joint.solver.bone3 == null)
                return;

            sourceTarget = joint.solver.target;
            if (sourceTarget != null)
            {
                // The proxy shares the original target's parent, and the original is kept as
                // sourceTarget.
                var go = new GameObject();
                target = go.transform;
                target.parent = sourceTarget.parent;
                joint.solver.target = target;
            }

            // Leg length is measured once, in the pose at Start.
            upperLength = Vector3.Distance(joint.solver.bone1.transform.position, joint.solver.bone2.transform.position);
            lowerLength += Vector3.Distance(joint.solver.bone2.transform.position, joint.solver.bone3.transform.position);
            bonesDistance = upperLength + lowerLength;
            initialKneePosition = joint.solver.bone2.transform.localPosition;
            initialFootPosition = joint.solver.bone3.transform.localPosition;
            
            joint.solver.OnPreUpdate += ResetBones;
            joint.solver.OnPostUpdate += StretchFoot;
            joint.solver.OnPostUpdate += ScaleLeg;
            
            
        }
        
        private void LateUpdate()
        {
            if (joint == null || sourceTarget == null || target == null)
                return;
            
            LimitReach();
        }
        
        private void LimitReach()
        {
            var maxDistance = bonesDistance * maxReach;

            var targetDirection = joint.solver.bone1.transform.position - sourceTarget.position;
            
            // Places the proxy on the line from the root to the real target, at most maxReach of
            // the full leg length away. Example: bones of 0.5 and 0.5 with maxReach 0.9 and a
            // target 1.2 away put the proxy 0.9 away.
            target.position = joint.solver.bone1.transform.position - targetDirection.normalized * Mathf.Min(maxDistance, targetDirection.magnitude);
        }
        
       

        private void ResetBones()
        {
            // Undoes last frame's stretching and scaling, which would otherwise compound because
            // ScaleLeg multiplies local positions.
            joint.solver.bone2.transform.localPosition = initialKneePosition;
            joint.solver.bone3.transform.localPosition = initialFootPosition;
        }

        private void StretchFoot()
        {
            joint.solver.bone3.transform.position = sourceTarget.position;
        }

        private void ScaleLeg()
        {
            var bone1 = joint.solver.bone1.transform;
            var bone2 = joint.solver.bone2.transform;
            var bone3 = joint.solver.bone3.transform;

            var footTargetPos = bone3.position;

            // This is the knee point on a straight root-to-foot line, split by the upper bone's
            // share of the length. Scale 0 puts the knee there, and scale 1 keeps the solved knee.
            var idealKneePosition = Vector3.Lerp(bone1.position, bone3.position, upperLength / bonesDistance);

            bone2.position = Vector3.Lerp(idealKneePosition, bone2.position, scale);
            bone3.position = footTargetPos;
            
            

            // Scale 0.5 multiplies the knee's local offset by 0.75 and the foot's by 0.625.
            bone2.localPosition *= Mathf.Lerp(0.5f, 1, scale);
            bone3.localPosition *= Mathf.Lerp(0.25f, 1, scale);

        }
    }
    
}
