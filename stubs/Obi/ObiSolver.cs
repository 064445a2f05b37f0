// Stands in for Obi 6 (Obi.ObiSolver, Oni.SolverParameters, Oni.ConstraintParameters, ObiNativeVector4List): a
// particle solver that simulates nothing. It keeps its settings, the actors it holds and their particles' positions
// (in the solver's space), placed where each actor's blueprint puts them when the actor is loaded.
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    public static class Oni
    {
        [System.Serializable]
        public struct SolverParameters
        {
            public float damping;
            public float sleepThreshold;
        }

        [System.Serializable]
        public struct ConstraintParameters
        {
            public bool enabled;
            public int iterations;
            public float SORFactor;

            internal ConstraintParameters(bool enabled, int iterations)
            {
                this.enabled = enabled;
                this.iterations = iterations;
                SORFactor = 1f;
            }
        }
    }

    /// <summary>A growable list of Vector4 (the solver's particle data).</summary>
    public class ObiNativeVector4List
    {
        private readonly List<Vector4> m_Items = new List<Vector4>();

        public int count
        {
            get { return m_Items.Count; }
        }

        public Vector4 this[int index]
        {
            get { return m_Items[index]; }
            set { m_Items[index] = value; }
        }

        internal void Add(Vector4 item)
        {
            m_Items.Add(item);
        }
    }

    public class ObiSolver : MonoBehaviour
    {
        public enum BackendType
        {
            Oni,
            Burst,
            Compute,
        }

        public BackendType backendType = BackendType.Burst;

        public Oni.SolverParameters parameters = new Oni.SolverParameters { damping = 0f, sleepThreshold = 0.001f };
        public Oni.ConstraintParameters distanceConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters bendingConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters particleCollisionConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters particleFrictionConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters collisionConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters frictionConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters skinConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters volumeConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters shapeMatchingConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters tetherConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters pinConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters stitchConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters densityConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters stretchShearConstraintParameters = new Oni.ConstraintParameters(true, 1);
        public Oni.ConstraintParameters bendTwistConstraintParameters = new Oni.ConstraintParameters(true, 1);

        private readonly List<ObiActor> m_Actors = new List<ObiActor>();
        private readonly ObiNativeVector4List m_Positions = new ObiNativeVector4List();

        /// <summary>The actors loaded in this solver.</summary>
        public List<ObiActor> actors
        {
            get { return m_Actors; }
        }

        /// <summary>Particle positions, in the solver's space.</summary>
        public ObiNativeVector4List positions
        {
            get { return m_Positions; }
        }

        /// <summary>Loads an actor: its blueprint's particles get solver slots at their world positions; returns the slots.</summary>
        internal int[] AddActor(ObiActor actor, ObiActorBlueprint blueprint)
        {
            if (!m_Actors.Contains(actor))
            {
                m_Actors.Add(actor);
            }
            int count = blueprint != null && blueprint.positions != null ? blueprint.positions.Length : 0;
            int[] indices = new int[count];
            for (int i = 0; i < count; ++i)
            {
                Vector3 local = transform.InverseTransformPoint(actor.transform.TransformPoint(blueprint.positions[i]));
                indices[i] = m_Positions.count;
                m_Positions.Add(new Vector4(local.x, local.y, local.z, 0f));
            }
            return indices;
        }

        internal void RemoveActor(ObiActor actor)
        {
            m_Actors.Remove(actor);
        }
    }

    /// <summary>Steps the solvers in its list (the stand-in solvers have nothing to step).</summary>
    public class ObiUpdater : MonoBehaviour
    {
        public List<ObiSolver> solvers = new List<ObiSolver>();
    }

    public class ObiFixedUpdater : ObiUpdater
    {
    }

    public class ObiLateUpdater : ObiUpdater
    {
    }
}
