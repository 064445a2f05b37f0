/*
 * Restores the twist of the first two bones of a FinalIK limb after the solver runs, keeping the
 * solved bend while undoing roll about one local axis. Start initiates each Limb from this
 * object's LimbIK and hooks its solver's pre- and post-update events. Before solving, each Limb
 * records the first two bones' world rotations. After solving, it turns them back about the twist
 * axis and restores the end bone's solved rotation.
 */
using System;
using RootMotion.FinalIK;
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(LimbIK))]
    public class BipedIKLimbRollFix : MonoBehaviour
    {
        [Serializable]
        public class Limb
        {
            /// <summary>
            /// 0 turns the fix off and 1 applies it fully; values between blend it, scaled by the
            /// solver's IK position weight.
            /// </summary>
            [Range(0.0f, 1.0f)]
            public float fixWeight = 1.0f;
            public LimbIK chain;
            private Transform firstBone;
            private Transform secondBone;
            private Transform thirdBone;

            private Quaternion firstBonePreRead;
            private Quaternion secondBonePreRead;

            private IKSolverLimb solver;
            /// <summary>
            /// Euler component used as the twist axis: X by default, Y when the first bone's name
            /// contains "leg" (case-sensitive).
            /// </summary>
            private int localTwistIndex = 0;

            public void Initiate(IKSolverLimb solver)
            {
                this.solver = solver;

                firstBone = solver.bone1.transform;
                secondBone = solver.bone2.transform;
                thirdBone = solver.bone3.transform;

                solver.bendModifier = IKSolverLimb.BendModifier.Goal;

                if (firstBone != null && firstBone.name.Contains("leg"))
                {
                    localTwistIndex = 1;
                }

            }


            public void OnPreUpdate(IKSolverLimb solver)
            {
                if (fixWeight <= 0)
                    return;

                if (this.solver != null && this.solver.IKPositionWeight <= 0)
                    return;

                // Re-initiates when the solver's first bone no longer matches the cached one, as
                // after SetChain rebinds the limb.
                if (this.solver == null || firstBone != solver.bone1.transform)
                {
                    Initiate(solver);
                }

                firstBonePreRead = firstBone.rotation;
                secondBonePreRead = secondBone.rotation;

                secondBonePreRead = secondBone.rotation;
            }

            public void OnPostUpdate()
            {
                if (fixWeight <= 0)
                    return;

                if (solver != null && solver.IKPositionWeight <= 0)
                    return;

                //Only fixes twist

                Quaternion preSolveSecondBone = secondBone.rotation;
                // Both values are read after the solver ran and before any correction, so the end
                // bone can be put back to its solved world rotation after its parents turn.
                Quaternion preSolveThirdBone = thirdBone.rotation;

                // The twist is one euler component of the rotation from the solved pose back to
                // the recorded one; rotating by it about the same local axis brings that component
                // back.
                float firstBoneTwist = (Quaternion.Inverse(firstBone.rotation) * firstBonePreRead).eulerAngles[localTwistIndex];
                Quaternion firstBoneTwistCorrection = Quaternion.Euler(new Vector3() { [localTwistIndex] = firstBoneTwist });

                float secondBoneTwist = (Quaternion.Inverse(secondBone.rotation) * secondBonePreRead).eulerAngles[localTwistIndex];
                Quaternion secondBoneTwistCorrection = Quaternion.Euler(new Vector3() { [localTwistIndex] = secondBoneTwist });



                // At full weight the first bone is corrected in local space, and the second bone
                // is set from its captured world rotation, so its parent's correction does not add
                // to it.
                if (fixWeight >= 1.0f)
                {
                    firstBone.rotation *= firstBoneTwistCorrection;
                    secondBone.rotation = preSolveSecondBone * secondBoneTwistCorrection;
                    thirdBone.rotation = preSolveThirdBone;
                    return;
                }

                // Partial weight blends by fixWeight × IKPositionWeight, for example 0.5 × 0.8 =
                // 0.4 of the correction.
                firstBone.rotation = Quaternion.Lerp(firstBone.rotation, firstBone.rotation * firstBoneTwistCorrection, fixWeight * solver.IKPositionWeight);
                secondBone.rotation = Quaternion.Lerp(secondBone.rotation, preSolveSecondBone * secondBoneTwistCorrection, fixWeight * solver.IKPositionWeight);
                thirdBone.rotation = preSolveThirdBone;
            }
        }

        public Limb[] limbs;
        private LimbIK ik;

        private void Start()
        {
            ik = GetComponent<LimbIK>();

            foreach (Limb limb in limbs)
            {
                limb.Initiate(ik.solver);
            }

            ik.solver.OnPreUpdate += this.OnPreUpdate;
            ik.solver.OnPostUpdate += this.OnPostUpdate;
        }

        /// <summary>
        /// Skipped while this component is disabled; the handlers stay subscribed until OnDestroy.
        /// </summary>
        void OnPreUpdate()
        {
            if (!enabled)
                return;

            foreach(Limb limb in limbs)
            {
                limb.OnPreUpdate(ik.solver);
            }
        }

        void OnPostUpdate()
        {
            if (!enabled)
                return;

            foreach (Limb limb in limbs)
            {
                limb.OnPostUpdate();
            }
        }

        void OnDestroy()
        {
            if (ik != null)
            {
                ik.solver.OnPreUpdate -= this.OnPreUpdate;
                ik.solver.OnPostUpdate -= this.OnPostUpdate;
            }
        }
    }
}
