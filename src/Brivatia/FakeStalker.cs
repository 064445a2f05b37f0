/*
 * Gives a scripted character helpers to walk, turn, aim a look bone and test sight, each moving by
 * a per-frame step scaled by Time.deltaTime. Callers invoke them every frame until a test such as
 * InPosition, AlignedWith or CanSee passes. The LookForward, LookLeft and LookRight variants aim
 * at fixed target transforms, and ToggleSpotlight switches a light on or off.
 */
using UnityEngine;

namespace brivatia
{
    public class FakeStalker : MonoBehaviour
    {
        [SerializeField]
        private Transform root;
        [Space]
        [SerializeField]
        private float walkSpeed = 2f;
        [SerializeField]
        private float rotationSpeed = 90f;
        [SerializeField]
        private float lookAtSpeed = 0.2f;
        [SerializeField]
        private float fastLookAtSpeed = 1f;

        [SerializeField]
        private Transform lookAtBone;
        [SerializeField]
        private Light spotLight;
        
        [SerializeField]
        [Range(0f, 1f)]
        private float dotCompareViewCone = 0.8f;

        [Space]
        [SerializeField]
        private Transform lookForwardTarget;
        [SerializeField]
        private Transform lookRightTarget;
        [SerializeField]
        private Transform lookLeftTarget;

        private Vector3 LookDirection => lookAtBone.forward;
        
        /// <summary>
        /// The character moves at walkSpeed units per second. While travelling it turns to face the
        /// destination. Once it exactly reaches the destination, it turns toward the destination's
        /// own rotation instead, so repeated calls finish in the required pose.
        /// </summary>
        public void GoTo(Transform destination)
        {
            root.position = Vector3.MoveTowards(root.position, destination.position, walkSpeed * Time.deltaTime);
            if (root.position == destination.position)
                root.rotation = Quaternion.RotateTowards(root.rotation, destination.rotation, rotationSpeed * Time.deltaTime);
            else
                root.rotation = Quaternion.RotateTowards(root.rotation, Quaternion.LookRotation(destination.position - root.position), rotationSpeed * Time.deltaTime);
        }

        public void GoTo(Vector3 destination)
        {
            root.position = Vector3.MoveTowards(root.position, destination, walkSpeed * Time.deltaTime);
            root.rotation = Quaternion.RotateTowards(root.rotation, Quaternion.LookRotation(destination - root.position), rotationSpeed * Time.deltaTime);
        }

        public bool InPosition(Vector3 position)
        {
            // A squared distance under 0.01 means within 0.1 units.
            return (root.position - position).sqrMagnitude < 0.01f;
        }

        public bool AlignedWith(Transform destination)
        {
            // Uses the same 0.1-unit position tolerance as InPosition. A quaternion dot above 0.99
            // means the two rotations are nearly equal.
            return (root.position - destination.position).sqrMagnitude < 0.01f && Quaternion.Dot(root.rotation, destination.rotation) > 0.99f;
        }

        public void LookAt(Vector3 destination)
        {
            LookAt(destination, lookAtSpeed);
        }

        public void LookAt(Vector3 destination, float lookAtSpeed)
        {
            // The bone's forward turns toward the target by at most lookAtSpeed radians per
            // second. LookRotation then rebuilds the bone's rotation from that direction.
            var dir = Vector3.RotateTowards(LookDirection, destination - lookAtBone.position, lookAtSpeed * Time.deltaTime,
                Time.deltaTime);
            lookAtBone.rotation = Quaternion.LookRotation(dir);
        }

        public bool CanSee(Vector3 position)
        {
            // The view cone is a dot-product test on unit vectors. With 0.8, the cone is about
            // 36.9 degrees either side of the look bone's forward.
            return Vector3.Dot((position - lookAtBone.position).normalized, LookDirection) > dotCompareViewCone;
        }

        public void LookForward()
        {
            LookAt(lookForwardTarget.position);
        }
        
        public void LookForward(float lookSpeed)
        {
            LookAt(lookForwardTarget.position, lookSpeed);
        }
        
        public void LookLeft()
        {
            LookAt(lookLeftTarget.position);
        }
        
        public void LookLeft(float lookSpeed)
        {
            LookAt(lookLeftTarget.position, lookSpeed);
        }
        
        public void LookRight()
        {
            LookAt(lookRightTarget.position);
        }
        
        public void LookRight(float lookSpeed)
        {
            LookAt(lookRightTarget.position, lookSpeed);
        }

        public void ToggleSpotlight(bool activeState)
        {
            // Switches the light's whole GameObject, not just the Light component.
            spotLight.gameObject.SetActive(activeState);
        }
        
        void Reset()
        {
            root = transform;
        }
    }
}
