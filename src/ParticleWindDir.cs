/*
 * Pushes particles along the reverse of the global shader vector WindDirection. Update reads the
 * vector, converts it into the system's simulation space, scales it by Force and the frame time,
 * and stores it in a Burst job. When the system schedules its particle update, the job adds that
 * velocity to every particle in parallel. The job struct is a field, so Update and the scheduling
 * callback share its state.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.ParticleSystemJobs;

[ExecuteInEditMode]
public class ParticleWindDir : MonoBehaviour
{
    public float Force = 1f;

    /// <summary>
    /// Caching the property ID avoids a string lookup every frame.
    /// </summary>
    private int windDirectionID = Shader.PropertyToID("WindDirection");
    ParticleSystem ps;
    ParticleSystem.MainModule mainModule;
    
    ApplyWindToParticlesJob applyWindToParticlesJob;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        mainModule = ps.main;
    }

    void Update()
    {
        if (ps == null)
        {
            return;
        }

        // The job adds this whole per-frame amount once per update, so the push builds at Force
        // per second.
        var force = Time.deltaTime * Force;
        
        // In Custom simulation space neither branch runs, so the wind stays zero.
        var windDir = Vector3.zero;
        if (mainModule.simulationSpace == ParticleSystemSimulationSpace.Local)
        {
            // InverseTransformDirection applies only the emitter's rotation, not its position.
            windDir = transform.InverseTransformDirection(-Shader.GetGlobalVector(windDirectionID));
        }

        if (mainModule.simulationSpace == ParticleSystemSimulationSpace.World)
        {
            windDir = -Shader.GetGlobalVector(windDirectionID);
        }
        
        // The Vector3 converts implicitly to the job's float3.
        applyWindToParticlesJob.windVelocity = windDir * force;
    }
    
    void OnParticleUpdateJobScheduled()
    {
        if (isActiveAndEnabled && ps)
        {
            // The particle system calls this when it schedules its own update job; particles are
            // processed in batches of 2048.
            applyWindToParticlesJob.Schedule(ps, 2048);
        }
    }
    
    /// <summary>
    /// Job adds the wind velocity to each particle's velocity in parallel
    /// </summary>
    [BurstCompile]
    struct ApplyWindToParticlesJob : IJobParticleSystemParallelFor
    {
        /// <summary>
        /// Marking the field ReadOnly lets the job safety system run the batches in parallel.
        /// </summary>
        [ReadOnly]
        public float3 windVelocity;

        public void Execute(ParticleSystemJobData particles, int index)
        {
            // Velocities are stored as separate x, y and z arrays, indexed by particle.
            NativeArray<float> velocityX = particles.velocities.x;
            NativeArray<float> velocityY = particles.velocities.y;
            NativeArray<float> velocityZ = particles.velocities.z;

            velocityX[index] += windVelocity.x;
            velocityY[index] += windVelocity.y;
            velocityZ[index] += windVelocity.z;
        }
    }
}
