/*
 * Builds an Obi rope at runtime from a list of path points. Update calls DoCreate once after play
 * starts. DoCreate needs a solver (the optional one or the game's) and at least two points, reuses
 * or adds the rope, cursor, renderer and smoother components, then applies material, thickness and
 * smoothing. Instantiate clones this component with new points and colliders and creates the rope
 * straight away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obi;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Obi/JSObiRopeHelperDeprecated")]
    public class JSObiRopeHelperDeprecated : MonoBehaviour
    {
        [Header("Material for rope")]
        public Material ropeMaterial;
        public ObiCollider startColliderRB;
        public ObiCollider endColliderRB;

        public float ropeThickness = 0.025f;

        [Range(0, 1)] public float resolution = 0.5f;
        [Range(0, 3)] public uint smoothing = 1;

        [Header("Make rope out of these points")]
        public List<Transform> pathPoints;

        [Header("Where runtime objects will be created")]
        public GameObject runtimeParent;

        [Header("If you have your own solver then add it here - otherwise leave blank to use default game solver")]
        public ObiSolver optionalSolver;

        [Header("If the rope will need to get longer at runtime, add some pooled particles.")]
        public int pooledParticles;

        [Header("Constrain start and end to their scene objects?")]
        public bool constrainStart = true;
        public bool constrainEnd = true;

        private ObiRope rope;
        private ObiRopeExtrudedRenderer ropeRenderer;
        private ObiPathSmoother pathSmoother;
        private ObiRopeCursor cursor;

        /// <summary>
        /// Set before DoCreate runs, so a DoCreate that returns early is not retried by Update.
        /// </summary>
        private bool created;

        private void Update()
        {
            if (!created)
            {
                if (Application.isPlaying)
                {
                    // we can do this rather than having a Start - as we require canvas to be done as initial phase of creating the loadflow
                    created = true;
                    DoCreate();
                }
            }
        }

        public void DoCreate()
        {
            // The solver check only decides whether to continue; the chosen solver isn't stored
            // here.
            if ( (optionalSolver?optionalSolver:AppManagerSomerville.ObiSolver) == null )
            {
                return;
            }

            if (pathPoints.Count < 2)
            {
                return;
            }

            // Components go onto runtimeParent when it is set, otherwise onto this object.
            // Existing rope, cursor, renderer and smoother components are reused instead of
            // duplicated.
            var g = runtimeParent ? runtimeParent : gameObject;

            // if object doesn't have this on already
            rope = g.GetComponent<ObiRope>() == null ? g.AddComponent<ObiRope>() : g.GetComponent<ObiRope>();
            cursor = g.GetComponent<ObiRopeCursor>() == null ? g.AddComponent<ObiRopeCursor>() : g.GetComponent<ObiRopeCursor>();
            ropeRenderer = g.GetComponent<ObiRopeExtrudedRenderer>() == null ? g.AddComponent<ObiRopeExtrudedRenderer>() : g.GetComponent<ObiRopeExtrudedRenderer>();
            pathSmoother = g.GetComponent<ObiPathSmoother>() == null ? g.AddComponent<ObiPathSmoother>() : g.GetComponent<ObiPathSmoother>();

            g.AddComponent<ObiRopeLineRenderer>();

            MeshRenderer m = g.GetComponent<MeshRenderer>();
            if (m)
            {
                m.material = ropeMaterial;
            }

            ropeRenderer.thicknessScale = ropeThickness;
            pathSmoother.smoothing = smoothing;

            StartCoroutine(Setup());
        }

        private IEnumerator Setup()
        {
            yield return null;
        }

        /// <summary>
        /// Parameters left at zero or null keep the values copied from this template. Disabling the
        /// clone stops its Update, so DoCreate runs only once, from here.
        /// </summary>
        public JSObiRopeHelperDeprecated Instantiate(Transform parent, List<Transform> pathPoints, ObiCollider startCollider, ObiCollider endCollider, Material overrideMaterial=null, float optionalThickness=0, uint optionalSmoothing=0, float optionalResolution=0)
        {

            var rope = GameObject.Instantiate<JSObiRopeHelperDeprecated>(this, parent);
            rope.enabled = false;
            rope.pathPoints = pathPoints;
            rope.startColliderRB = startCollider;
            rope.endColliderRB = endCollider;
            // An end is constrained to its scene object only when no collider is supplied for that
            // end.
            rope.constrainStart = (rope.startColliderRB == null);
            rope.constrainEnd = (rope.endColliderRB == null);

            if (overrideMaterial)
            {
                rope.ropeMaterial = overrideMaterial;
            }

            if (optionalThickness!=0)
            {
                rope.ropeThickness = optionalThickness;
            }

            if (optionalSmoothing!=0)
            {
                rope.smoothing = optionalSmoothing;
            }

            if (optionalResolution!=0)
            {
                rope.resolution = optionalResolution;
            }


            rope.DoCreate();

            return rope;
        }


        void OnDrawGizmos()
        {
            if (Application.isPlaying)
            {
                return;
            }

            // Nothing is drawn if any point is unassigned. Segments alternate colours, white for
            // odd i and red for even i.
            if (pathPoints != null && !pathPoints.Contains(null))
            {
                for (int i = 1; i < pathPoints.Count; i++)
                {
                    // draw skeleton (transform path)
                    DebugManager.DrawArrow( pathPoints[i - 1].position, pathPoints[i].position, ((i%2==0)?Color.red:Color.white), 0, true, false);
                }
            }
        }

    }
}
