/*
 * Each frame, measures how far apart two skeleton bones are along one axis of the Animator's
 * orientation and writes the result into a float Animator parameter. Start looks for an Animator
 * in children when none is assigned; if it still finds none, it shows an error dialog and disables
 * the component. Update fetches both bones from the skeleton instance and rotates their world
 * positions by the inverse of the Animator's rotation. It then subtracts B from A on the chosen
 * axis and sets the parameter through the cached hash. Subclasses can skip frames by overriding
 * UpdateThisFrame.
 */
using UnityEngine;
namespace brivatia
{
    public class AnimatorBoneTester : MonoBehaviour
    {
        public BipedSkeletonRuntimeInstance instance;
        [Header("Leave animator blank to search on start")]
        public Animator animator;

        public string variableName;
        [System.NonSerialized]
        int variableHash = -1;
        /// <summary>
        /// Computed from variableName on first read and then cached, so renaming the variable
        /// afterwards has no effect.
        /// </summary>
        public int hash {
            get {
                if (variableHash == -1) {
                    variableHash = Animator.StringToHash(variableName);
                }
                return variableHash;
            }
        }
        public enum eAxis {
            x,
            y,
            z,
        }


        public BipedSkeletonDefinition.eBone boneA = BipedSkeletonDefinition.eBone.LeftFoot;
        public BipedSkeletonDefinition.eBone boneB = BipedSkeletonDefinition.eBone.RightFoot;
        public eAxis axisToCompare = eAxis.z;

        /// <summary>
        /// Returns A minus B on the selected axis: with axis z, A at 0.3 and B at -0.1 gives 0.4.
        /// </summary>
        float DoComparison(Vector3 localA, Vector3 localB) {
            switch (axisToCompare) {
                case eAxis.x:   return localA.x - localB.x;
                case eAxis.y: return localA.y - localB.y;
                default: return localA.z - localB.z;
            }
        }

        void Start()
        {
            if (!animator) {
                animator = GetComponentInChildren<Animator>();
            }

            if (!animator) {
                DebugManager.PostErrorDialog(title: "AnimatorBoneTester", body: string.Format("Failed to find animator on {0}", name), ok: "OK");
                this.enabled = false;
            }
        }

        protected virtual bool UpdateThisFrame { 
            get {
                return true;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (animator && UpdateThisFrame) {
                // get world rotation of animator
                Quaternion rotToLocalSpace = Quaternion.Inverse(animator.transform.rotation);

                GameObject a = instance.GetBone(boneA, false);
                if (a) {
                    GameObject b = instance.GetBone(boneB, false);
                    if (b) {
                        // Only rotation is undone, not the Animator's position, so these are not
                        // true local positions; the shared offset cancels in the subtraction.
                        Vector3 aLocal = rotToLocalSpace * a.transform.position;
                        Vector3 bLocal = rotToLocalSpace * b.transform.position;

                        float distance = DoComparison(aLocal, bLocal);
                        animator.SetFloat(hash, distance);
                    }
                }


            }
        }
    }
}
