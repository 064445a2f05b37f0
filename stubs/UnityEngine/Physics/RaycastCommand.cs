// Stands in for the Unity engine (UnityEngine.RaycastCommand): a batched ray query. The batch answers at once
// as the empty world answers: every result is an empty hit (no collider).
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public struct RaycastCommand
    {
        public Vector3 from;
        public Vector3 direction;
        public float distance;
        public int layerMask;
        public int maxHits;

        public RaycastCommand(Vector3 from, Vector3 direction, float distance = float.MaxValue, int layerMask = ~(1 << 2), int maxHits = 1)
        {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
            this.maxHits = maxHits;
        }

        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default(JobHandle))
        {
            dependsOn.Complete();
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = default(RaycastHit);
            }
            return default(JobHandle);
        }
    }
}
