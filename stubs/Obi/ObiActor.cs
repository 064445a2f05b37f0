// Stands in for Obi 6 (Obi.ObiActor, ObiRopeBase, ObiRope, ObiStructuralElement): particle actors with no
// simulation. An enabled actor under a solver is loaded into it: its blueprint's particles get solver slots at their
// positions, and a rope gets one structural element per pair of consecutive particles, whose rest lengths add up to
// the rope's rest length. Positions only change if something sets them, so a rope keeps its blueprint's shape.
// An actor moved under another parent moves to the solver above its new place, as in Obi.
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    public abstract class ObiActor : MonoBehaviour
    {
        private ObiSolver m_Solver;
        private int[] m_SolverIndices;

        public ObiSolver solver
        {
            get { return m_Solver; }
        }

        internal bool isLoaded
        {
            get { return m_Solver != null && m_SolverIndices != null; }
        }

        public abstract ObiActorBlueprint sourceBlueprint { get; }

        public ObiActorBlueprint blueprint
        {
            get { return sourceBlueprint; }
        }

        public int particleCount
        {
            get { return blueprint != null ? blueprint.particleCount : 0; }
        }

        public int activeParticleCount
        {
            get { return blueprint != null ? blueprint.activeParticleCount : 0; }
        }

        /// <summary>The solver index of an actor particle (-1 if the actor is not loaded or has no such particle).</summary>
        public int GetParticleRuntimeIndex(int index)
        {
            if (!isLoaded || index < 0 || index >= m_SolverIndices.Length)
            {
                return -1;
            }
            return m_SolverIndices[index];
        }

        /// <summary>The world position of a solver particle (zero if there is no such particle).</summary>
        public Vector3 GetParticlePosition(int solverIndex)
        {
            if (!isLoaded || solverIndex < 0 || solverIndex >= m_Solver.positions.count)
            {
                return Vector3.zero;
            }
            Vector4 p = m_Solver.positions[solverIndex];
            return m_Solver.transform.TransformPoint(new Vector3(p.x, p.y, p.z));
        }

        protected virtual void OnEnable()
        {
            Load();
        }

        protected virtual void OnDisable()
        {
            Unload();
        }

        private void OnTransformParentChanged()
        {
            if (isActiveAndEnabled && GetComponentInParent<ObiSolver>() != m_Solver)
            {
                Reload();
            }
        }

        /// <summary>Loads the actor into the solver above it again (after its blueprint changed).</summary>
        protected void Reload()
        {
            Unload();
            if (isActiveAndEnabled)
            {
                Load();
            }
        }

        protected virtual void OnLoaded()
        {
        }

        private void Load()
        {
            ObiSolver parentSolver = GetComponentInParent<ObiSolver>();
            if (parentSolver == null)
            {
                return;
            }
            m_Solver = parentSolver;
            m_SolverIndices = parentSolver.AddActor(this, sourceBlueprint);
            OnLoaded();
        }

        private void Unload()
        {
            if (m_Solver != null)
            {
                m_Solver.RemoveActor(this);
            }
            m_Solver = null;
            m_SolverIndices = null;
        }
    }

    public class ObiStructuralElement
    {
        /// <summary>The actor indices of the element's two particles.</summary>
        public int particle1;
        public int particle2;
        public float restLength;
    }

    public abstract class ObiRopeBase : ObiActor
    {
        public List<ObiStructuralElement> elements = new List<ObiStructuralElement>();

        /// <summary>The sum of the elements' rest lengths.</summary>
        public float restLength
        {
            get
            {
                float length = 0f;
                foreach (ObiStructuralElement element in elements)
                {
                    length += element.restLength;
                }
                return length;
            }
        }

        /// <summary>The path of the rope's blueprint.</summary>
        public ObiPath path
        {
            get
            {
                ObiRopeBlueprintBase ropeBlueprint = sourceBlueprint as ObiRopeBlueprintBase;
                return ropeBlueprint != null ? ropeBlueprint.path : null;
            }
        }

        /// <summary>The current length: the sum of the distances between the elements' particles.</summary>
        public float CalculateLength()
        {
            float length = 0f;
            foreach (ObiStructuralElement element in elements)
            {
                length += Vector3.Distance(GetParticlePosition(GetParticleRuntimeIndex(element.particle1)), GetParticlePosition(GetParticleRuntimeIndex(element.particle2)));
            }
            return length;
        }

        protected override void OnLoaded()
        {
            elements.Clear();
            ObiActorBlueprint bp = sourceBlueprint;
            if (bp == null || bp.positions == null)
            {
                return;
            }
            Vector3 scale = transform.lossyScale;
            for (int i = 0; i + 1 < bp.activeParticleCount && i + 1 < bp.positions.Length; ++i)
            {
                ObiStructuralElement element = new ObiStructuralElement();
                element.particle1 = i;
                element.particle2 = i + 1;
                element.restLength = Vector3.Scale(bp.positions[i + 1] - bp.positions[i], scale).magnitude;
                elements.Add(element);
            }
        }
    }

    public class ObiRope : ObiRopeBase
    {
        [SerializeField]
        private ObiRopeBlueprint m_RopeBlueprint;

        public ObiCollisionMaterial collisionMaterial;

        public ObiRopeBlueprint ropeBlueprint
        {
            get { return m_RopeBlueprint; }
            set
            {
                if (m_RopeBlueprint != value)
                {
                    m_RopeBlueprint = value;
                    Reload();
                }
            }
        }

        public override ObiActorBlueprint sourceBlueprint
        {
            get { return m_RopeBlueprint; }
        }
    }
}
