using UnityEngine;
namespace RootMotion
{
    public class BipedReferences { }
}
namespace RootMotion.FinalIK
{
    public class SolverManager : MonoBehaviour { }
    public class IK : SolverManager { }
    public class AimIK : IK { }
    public class FullBodyBipedIK : IK { }
    public class LimbIK : IK { }
    public class LookAtIK : IK { }
    public class CCDIK : IK { }
    public class TrigonometricIK : IK { }
    public class Grounder : MonoBehaviour { }
    public class GrounderFBBIK : Grounder { }
    public class GrounderQuadruped : Grounder { }
    public class IKSolver { public class Bone { } }
    public class IKSolverLimb : IKSolver { }
    public class IKEffector { }
    public class OffsetModifier : MonoBehaviour { }
    public class Amplifier : OffsetModifier { }
}
namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour { }
    public class Muscle { }
    public class BipedRagdollCreator : MonoBehaviour { }
    public struct BipedRagdollReferences { }
}
