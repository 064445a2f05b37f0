// Stands in for the Unity engine (UnityEngine.ParticleSystemJobs): a particle job runs at once, on the calling
// thread, over the system's kept particles, and what it writes to their velocities is kept.
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine.ParticleSystemJobs
{
    public interface IJobParticleSystemParallelFor
    {
        void Execute(ParticleSystemJobData jobData, int index);
    }

    public struct ParticleSystemNativeArray3
    {
        public NativeArray<float> x;
        public NativeArray<float> y;
        public NativeArray<float> z;
    }

    public struct ParticleSystemJobData
    {
        /// <summary>
        /// Unity's job data also offers positions, colours and more; here only velocities are
        /// exposed.
        /// </summary>
        private readonly ParticleSystemNativeArray3 velocitiesValue;

        internal ParticleSystemJobData(ParticleSystemNativeArray3 velocities)
        {
            velocitiesValue = velocities;
        }

        public ParticleSystemNativeArray3 velocities { get { return velocitiesValue; } }
    }

    public static class IJobParticleSystemParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, ParticleSystem ps, int minIndicesPerJobCount = 32, JobHandle dependsOn = default(JobHandle)) where T : struct, IJobParticleSystemParallelFor
        {
            // minIndicesPerJobCount is ignored; Unity uses it to batch indices across worker
            // threads.
            dependsOn.Complete();
            var particles = ps.KeptParticles;
            int count = particles.Count;
            ParticleSystemNativeArray3 velocities = new ParticleSystemNativeArray3();
            velocities.x = new NativeArray<float>(count, Allocator.Temp);
            velocities.y = new NativeArray<float>(count, Allocator.Temp);
            velocities.z = new NativeArray<float>(count, Allocator.Temp);
            for (int i = 0; i < count; i++)
            {
                Vector3 v = particles[i].velocity;
                velocities.x[i] = v.x;
                velocities.y[i] = v.y;
                velocities.z[i] = v.z;
            }
            ParticleSystemJobData data = new ParticleSystemJobData(velocities);
            for (int i = 0; i < count; i++)
            {
                jobData.Execute(data, i);
            }
            for (int i = 0; i < count; i++)
            {
                ParticleSystem.Particle particle = particles[i];
                particle.velocity = new Vector3(velocities.x[i], velocities.y[i], velocities.z[i]);
                particles[i] = particle;
            }
            velocities.x.Dispose();
            velocities.y.Dispose();
            velocities.z.Dispose();
            return default(JobHandle);
        }
    }
}
