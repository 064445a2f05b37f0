using Unity.Mathematics;
using UnityEngine;

namespace brivatia
{
    // An observer system that handles asking the local objects for a floor or a ray test and object positions
    // This is so objects don't need to assume Unity's floor, but can handle a more abitary define idea of a surface
    public class StalkerSurfaceManager : RegisteredObjectManagerSingleton<StalkerSurfaceData>
    {
        override public void OnStart()
        {
            base.OnStart();
            // Cached typed instance so static callers skip the cast each query.
            SSMInstance = RegisteredObjectManagerSingleton<StalkerSurfaceData>.instance as StalkerSurfaceManager;
            MaxStalkerRayCasts = 0;
            MaxStalkerSphereCasts = 0;
        }

        static public StalkerSurfaceManager SSMInstance { get; protected set; } = null;

        static public bool _OptimisationEnabled = true;

        // How many sphere casts for stalkers used per frame!
        static public int StalkerRayCastsThisFrame = 0;
        static public int MaxStalkerRayCasts = 0;

        static public int StalkerSphereCastsThisFrame = 0;
        static public int MaxStalkerSphereCasts = 0;

        private int lastReportSphereCast = -1;

        /// <summary>
        /// Records the peak per-frame cast counts and then resets the per-frame counters for the
        /// next frame.
        /// </summary>
        private void LateUpdate()
        {
            // Have we used more than our predefined max number of RayCasts & SphereCasts
            if (MaxStalkerRayCasts < StalkerRayCastsThisFrame)
            {
                MaxStalkerRayCasts = StalkerRayCastsThisFrame;
            }

            if (MaxStalkerSphereCasts < StalkerSphereCastsThisFrame)
            {
                MaxStalkerSphereCasts = StalkerSphereCastsThisFrame;
            }

            if (lastReportSphereCast != StalkerSphereCastsThisFrame)
            {
                lastReportSphereCast = StalkerSphereCastsThisFrame;
            }

            StalkerRayCastsThisFrame = 0;
            StalkerSphereCastsThisFrame = 0;
        }

        /// <summary>
        /// Providers are asked in registration order and the first that claims the point wins, so
        /// overlapping zones depend on that order.
        /// </summary>
        static public bool DoSurfaceTest(Vector3 testCentre, out Vector3 bestFloor, out Vector3 bestNormal)
        {
            if (SSMInstance)
            {
                for (int i = 0; i < SSMInstance.ActiveItems.Count; ++i)
                {
                    if (SSMInstance.ActiveItems[i].DoSurfaceTest(testCentre, out bestFloor, out bestNormal))
                    {
                        return true;
                    }
                }
            }

            bestFloor = testCentre;
            bestNormal = Vector3.up;
            return false;
        }
    }

    public class StalkerSurfaceTest : MonoBehaviour
    {
        // Update is called once per frame
        void Update()
        {
            if (StalkerSurfaceManager.DoSurfaceTest(transform.position, out Vector3 bestFloor, out Vector3 bestNormal))
            {
                DebugManager.DrawArrow(transform.position, bestFloor, Color.cyan, 0, true, false);
                DebugManager.DrawArrow(bestFloor, bestNormal + bestFloor, Color.red, 0, true, false);
                DebugManager.DrawStar(bestNormal, bestFloor, 0.1f, 0.05f, 10, Color.blue, 0, true);
            }
        }
    }
}
