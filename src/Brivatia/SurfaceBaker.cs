using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    // Do the pre-build and generation of all surface data needed
    [ExecuteAlways]
    public class SurfaceBaker : MonoBehaviour
    {
        public Transform TestMeHere;    // the object that we will be testing!

        public bool rebuild = false;

        public float sphereRadius = 0.2f;   // how big of a radius we test for overlaps with teh sphere
        public float sweepingStep = 0.01f;  // how big our steps are when we pulsh the cast up from the surface to get nearby surface details

        public bool showDebug = false;
        public LayerMask collisionMask;

        // Utility to be useful
        [Header("Where to find colliders that define the surface")]
        public Transform colliders = null;

        // All the volumes that we want to search for surfaces within
        public List<SurfaceBakerVolume> volumes;

        /// <summary>
        /// Runs in edit mode too because of ExecuteAlways; ticking rebuild in the inspector
        /// triggers a single rebuild.
        /// </summary>
        void Update()
        {
            if (rebuild == true)
            {
                rebuild = false;
                DoRebuild();
            }

            if( TestMeHere)
            {
                for (int i = 0; i < volumes.Count; ++i)
                {
                    float distance;
                    // Brute-force search each frame; -1 means this volume has no surface point.
                    int closestIndex = volumes[i].FindClosestSurface_SLOW(TestMeHere.position, out distance);
                    if (closestIndex != -1)
                    {
                        Vector3 position;
                        volumes[i].GetPositionData(closestIndex, out position);
                        DebugManager.DrawArrow(TestMeHere.position, position, Color.green, 0, true, false);
                    }

                }
            }
        }
        private void DoRebuild()
        {
            for (int i = 0; i < volumes.Count; ++i)
            {
                if (volumes[i])
                {
                    volumes[i].DoBuild(this);
                }
            }
        }

       

        private void OnDrawGizmos()
        {
            if (showDebug)
            {
                DrawDebug();
            }
        }

        // this is our debug draw method
        private void DrawDebug()
        {
            for (int i = 0; i < volumes.Count; ++i)
            {
                if (volumes[i])
                {
                    volumes[i].DrawDebug(this);
                }
            }
        }
    }
}
