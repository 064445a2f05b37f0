// Stands in for Final IK's full-body biped solver (RootMotion.FinalIK.IKSolverFullBodyBiped, IKEffector, FBIKChain,
// IKConstraintBend, IKMappingLimb): effectors, chains and mappings keep their targets and weights; nothing is solved.
using UnityEngine;

namespace RootMotion.FinalIK
{
    [System.Serializable]
    public class IKEffector
    {
        public Transform target;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public float positionWeight;
        public float rotationWeight;
    }

    [System.Serializable]
    public class IKConstraintBend
    {
        public Transform bendGoal;
        public float weight;
    }

    [System.Serializable]
    public class FBIKChain
    {
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    [System.Serializable]
    public class IKMappingLimb
    {
        public float maintainRotationWeight;
    }

    [System.Serializable]
    public class IKSolverFullBodyBiped : IKSolver
    {
        public IKEffector[] effectors = new IKEffector[]
        {
            new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(), new IKEffector(),
        };

        public FBIKChain leftArmChain = new FBIKChain();
        public FBIKChain rightArmChain = new FBIKChain();
        public FBIKChain leftLegChain = new FBIKChain();
        public FBIKChain rightLegChain = new FBIKChain();

        public IKMappingLimb leftArmMapping = new IKMappingLimb();
        public IKMappingLimb rightArmMapping = new IKMappingLimb();

        // Final IK's effector order: body, left shoulder, right shoulder, left thigh, right thigh, left hand, right hand, left foot, right foot.
        public IKEffector bodyEffector { get { return effectors[0]; } }
        public IKEffector leftShoulderEffector { get { return effectors[1]; } }
        public IKEffector rightShoulderEffector { get { return effectors[2]; } }
        public IKEffector leftHandEffector { get { return effectors[5]; } }
        public IKEffector rightHandEffector { get { return effectors[6]; } }
        public IKEffector leftFootEffector { get { return effectors[7]; } }
        public IKEffector rightFootEffector { get { return effectors[8]; } }
    }
}
