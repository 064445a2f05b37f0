/*
 * Places and tilts a hip transform between two legs. The vertical bob of each leg's hipParent is
 * taken and scaled twice: once by verticalMovementScale for position and once by tiltMovementScale
 * for tilt. Each point is carried through the leg's transform, re-expressed relative to this
 * component's transform instead of the leg's parent, and averaged. The hip rotation comes from the
 * line between the two tilt points, kept upright against this transform's up axis.
 */
using UnityEngine;

namespace Brivatia
{
    [DefaultExecutionOrder(130)]
    [ExecuteAlways]
    public class StalkerLeg2Pair : MonoBehaviour
    {
        public StalkerLeg2 leftLeg;
        public StalkerLeg2 rightLeg;
        
        public Transform hip;
        public float spineT;
        public float row;

        public float verticalMovementScale = 2;
        public float tiltMovementScale = 0.25f;
        
        void FixedUpdate()
        {
            // Does nothing until both legs are assigned; it also runs in edit mode.
            if (leftLeg == null || rightLeg == null) return;

            Vector3 leftLocal = leftLeg.hipParent.transform.localPosition;
            Vector3 rightLocal = rightLeg.hipParent.transform.localPosition;

            Vector3 leftTiltLocal = leftLocal;
            Vector3 rightTiltLocal = rightLocal;

            leftLocal.y *= verticalMovementScale;
            rightLocal.y *= verticalMovementScale;
            leftTiltLocal.y *= tiltMovementScale;
            rightTiltLocal.y *= tiltMovementScale;

            // The leg's local-to-world matrix, then back into its parent's space, then out through
            // this transform. The leg offset therefore follows this pair's placement rather than
            // the leg's own parent.
            Matrix4x4 parentToParentLeft = transform.localToWorldMatrix * leftLeg.transform.parent.localToWorldMatrix.inverse *
                                           leftLeg.transform.localToWorldMatrix;
            Matrix4x4 parentToParentRight = transform.localToWorldMatrix * rightLeg.transform.parent.localToWorldMatrix.inverse *
                                           rightLeg.transform.localToWorldMatrix;

            leftLocal = parentToParentLeft.MultiplyPoint(leftLocal);
            rightLocal = parentToParentRight.MultiplyPoint(rightLocal);
            leftTiltLocal = parentToParentLeft.MultiplyPoint(leftTiltLocal);
            rightTiltLocal = parentToParentRight.MultiplyPoint(rightTiltLocal);

            // The hip sits halfway between the two scaled bob points.
            Vector3 position = Vector3.Lerp(leftLocal, rightLocal, 0.5f);

            // The hip's side axis runs from the right tilt point to the left one. Orthonormalising
            // against this transform's up gives the hip a forward axis that is level and
            // perpendicular to that line.
            Vector3 localForward = (leftTiltLocal - rightTiltLocal).normalized;
            Vector3 localUp = transform.up;
            Vector3 localRight = Vector3.Cross(localUp, localForward).normalized;
            localUp = Vector3.Cross(localForward, localRight);
            Quaternion rotation = Quaternion.LookRotation(localRight, localUp);
            
            hip.position = position;
            hip.rotation = rotation;
            
        }
    }
}
