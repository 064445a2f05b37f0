// Stands in for Final IK's solvers (RootMotion.FinalIK.IKSolver and kinds: IKSolverHeuristic, IKSolverAim,
// IKSolverCCD, IKSolverLookAt, IKSolverTrigonometric, IKSolverLimb): they keep their bones, targets and weights and
// solve nothing. Initiate raises OnPreInitiate/OnPostInitiate and Update raises OnPreUpdate/OnPostUpdate, so code
// hooked on a solver runs at the points it would.
using System.Collections.Generic;
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class IKSolver
    {
        public delegate void UpdateDelegate();

        [System.Serializable]
        public class Bone
        {
            public Transform transform;
            public float weight = 1f;

            public Bone()
            {
            }

            public Bone(Transform transform)
            {
                this.transform = transform;
            }

            public Bone(Transform transform, float weight)
            {
                this.transform = transform;
                this.weight = weight;
            }
        }

        public Vector3 IKPosition;
        public float IKPositionWeight = 1f;

        public UpdateDelegate OnPreInitiate;
        public UpdateDelegate OnPostInitiate;
        public UpdateDelegate OnPreUpdate;
        public UpdateDelegate OnPostUpdate;

        private bool m_Initiated;

        internal bool initiated
        {
            get { return m_Initiated; }
        }

        public void SetIKPosition(Vector3 position)
        {
            IKPosition = position;
        }

        public void SetIKPositionWeight(float weight)
        {
            IKPositionWeight = Mathf.Clamp01(weight);
        }

        public float GetIKPositionWeight()
        {
            return IKPositionWeight;
        }

        internal void Initiate(Transform root)
        {
            if (OnPreInitiate != null)
            {
                OnPreInitiate();
            }
            m_Initiated = true;
            if (OnPostInitiate != null)
            {
                OnPostInitiate();
            }
        }

        /// <summary>One solver update: the hooks run; nothing is solved.</summary>
        public void Update()
        {
            if (OnPreUpdate != null)
            {
                OnPreUpdate();
            }
            if (OnPostUpdate != null)
            {
                OnPostUpdate();
            }
        }
    }

    public abstract class IKSolverHeuristic : IKSolver
    {
        public Transform target;
        public Bone[] bones = new Bone[0];

        public bool AddBone(Transform bone)
        {
            foreach (Bone existing in bones)
            {
                if (existing.transform == bone)
                {
                    return false;
                }
            }
            List<Bone> list = new List<Bone>(bones);
            list.Add(new Bone(bone));
            bones = list.ToArray();
            return true;
        }
    }

    [System.Serializable]
    public class IKSolverAim : IKSolverHeuristic
    {
        /// <summary>The transform that is aimed at the IK position.</summary>
        public Transform transform;
    }

    [System.Serializable]
    public class IKSolverCCD : IKSolverHeuristic
    {
    }

    [System.Serializable]
    public class IKSolverLookAt : IKSolver
    {
        public Transform target;

        private Transform[] m_Spine = new Transform[0];
        private Transform m_Head;
        private Transform[] m_Eyes = new Transform[0];

        /// <summary>Sets the spine bones, the head and the eyes (null for none) that turn to look; root is the character's root.</summary>
        public void SetChain(Transform[] spine, Transform head, Transform[] eyes, Transform root)
        {
            m_Spine = spine ?? new Transform[0];
            m_Head = head;
            m_Eyes = eyes ?? new Transform[0];
        }
    }

    [System.Serializable]
    public class IKSolverTrigonometric : IKSolver
    {
        public Transform target;
        public Vector3 bendNormal = Vector3.right;
        public Bone bone1 = new Bone();
        public Bone bone2 = new Bone();
        public Bone bone3 = new Bone();
        public Quaternion IKRotation = Quaternion.identity;
        public float IKRotationWeight = 1f;
        public Vector3 bendGoalPosition;
        public float bendGoalWeight;

        /// <summary>Sets the three bones of the limb; root is the character's root.</summary>
        public void SetChain(Transform bone1, Transform bone2, Transform bone3, Transform root)
        {
            this.bone1.transform = bone1;
            this.bone2.transform = bone2;
            this.bone3.transform = bone3;
        }

        /// <summary>Kept: the point the middle joint bends towards, with its weight.</summary>
        public void SetBendGoalPosition(Vector3 goalPosition, float weight)
        {
            bendGoalPosition = goalPosition;
            bendGoalWeight = Mathf.Clamp01(weight);
        }
    }

    [System.Serializable]
    public class IKSolverLimb : IKSolverTrigonometric
    {
        public enum BendModifier
        {
            Animation,
            Target,
            Parent,
            Arm,
            Goal,
        }

        public BendModifier bendModifier;
    }
}
