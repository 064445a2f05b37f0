// Stands in for the Unity engine (Unity.Jobs: JobHandle, IJob, IJobParallelFor and their Schedule extensions):
// there is no worker thread; scheduling a job runs it at once on the calling thread (each index in order) and
// hands back a handle that is already complete.
namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted
        {
            get { return true; }
        }

        public void Complete()
        {
        }

        public static JobHandle CombineDependencies(Unity.Collections.NativeArray<JobHandle> jobs)
        {
            return default(JobHandle);
        }

        public static void ScheduleBatchedJobs()
        {
        }
    }

    public interface IJob
    {
        void Execute();
    }

    public interface IJobParallelFor
    {
        void Execute(int index);
    }

    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default(JobHandle)) where T : struct, IJob
        {
            jobData.Execute();
            return default(JobHandle);
        }
    }

    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParallelFor
        {
            for (int index = 0; index < arrayLength; index++)
            {
                jobData.Execute(index);
            }
            return default(JobHandle);
        }
    }
}
