/*
 * Keeps this transform midway between two others, turned so its forward axis is level and
 * perpendicular to the line between them, using the parent's up axis. It runs in FixedUpdate, also
 * in edit mode.
 */
using UnityEngine;

namespace Brivatia
{
    [DefaultExecutionOrder(130)]
    [ExecuteAlways]
    public class StalkerMidpoint : MonoBehaviour
    {
        public Transform leftTransform;
        public Transform rightTransform;
        
        void FixedUpdate()
        {
            if (leftTransform == null || rightTransform == null) return;

            Vector3 leftLocal = leftTransform.position;
            Vector3 rightLocal = rightTransform.position;

            Vector3 position = Vector3.Lerp(leftLocal, rightLocal, 0.5f);

            // The parent must exist; the left-minus-right line becomes the side axis.
            Vector3 localForward = (leftLocal - rightLocal).normalized;
            Vector3 localUp = transform.parent.up;
            Vector3 localRight = Vector3.Cross(localUp, localForward).normalized;
            localUp = Vector3.Cross(localForward, localRight);
            Quaternion rotation = Quaternion.LookRotation(localRight, localUp);
            
            transform.position = position;
            transform.rotation = rotation;
        }
    }
}
