// Stands in for Final IK's components (RootMotion.FinalIK.SolverManager, IK, AimIK, CCDIK, LimbIK, LookAtIK,
// TrigonometricIK, FullBodyBipedIK): each holds its solver; the solver is initiated at Start and updated (its hooks
// run, nothing is solved) in LateUpdate while the component is enabled.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class SolverManager : MonoBehaviour
    {
        /// <summary>Stops the component updating its solver.</summary>
        public void Disable()
        {
            enabled = false;
        }
    }

    public abstract class IK : SolverManager
    {
        public abstract IKSolver GetIKSolver();

        protected virtual void Start()
        {
            IKSolver solver = GetIKSolver();
            if (solver != null && !solver.initiated)
            {
                solver.Initiate(transform);
            }
        }

        protected virtual void LateUpdate()
        {
            IKSolver solver = GetIKSolver();
            if (solver != null && solver.initiated)
            {
                solver.Update();
            }
        }
    }

    public class AimIK : IK
    {
        public IKSolverAim solver = new IKSolverAim();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class CCDIK : IK
    {
        public IKSolverCCD solver = new IKSolverCCD();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class LimbIK : IK
    {
        public IKSolverLimb solver = new IKSolverLimb();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class LookAtIK : IK
    {
        public IKSolverLookAt solver = new IKSolverLookAt();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class TrigonometricIK : IK
    {
        public IKSolverTrigonometric solver = new IKSolverTrigonometric();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }
    }

    public class FullBodyBipedIK : IK
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();

        public override IKSolver GetIKSolver()
        {
            return solver;
        }

        /// <summary>Sets the bone references; rootNode is the bone the solver treats as its root (the pelvis if null).</summary>
        public void SetReferences(BipedReferences references, Transform rootNode)
        {
            this.references = references;
        }
    }
}
