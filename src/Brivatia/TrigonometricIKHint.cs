/*
 * Steers the two-bone IK's bend toward a hint transform. Before the solver initiates and before
 * each update, it sets the bend normal perpendicular to the plane through the root, the hint and
 * the end bone.
 */
using RootMotion.FinalIK;
using UnityEngine;

namespace Brivatia
{
    public class TrigonometricIKHint : MonoBehaviour
    {
        private TrigonometricIK joint;
        public Transform bendHint;

        private void Start()
        {
            joint = GetComponent<TrigonometricIK>();
            joint.solver.OnPreUpdate += Fixup;
            joint.solver.OnPreInitiate += Fixup;
        }

        private void Fixup()
        {
            var rootPosition = joint.solver.bone1.transform.position;
            var hintPosition = bendHint.position;
            var endPosition = joint.solver.bone3.transform.position;

            joint.solver.bendNormal = Vector3.Cross((hintPosition-rootPosition), (endPosition-rootPosition)).normalized;
        }
    }
    
}
