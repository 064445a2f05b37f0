/*
 * Pulls every live particle of this object's ParticleSystem toward the target each LateUpdate, in
 * edit mode too. The target is first converted into the system's simulation space. Particles are
 * read into a reused buffer, given extra velocity and written back.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ParticleAttractionPoint : MonoBehaviour
{
    public Transform target;
    public float Force = 1f;

    ParticleSystem ps;
    ParticleSystem.Particle[] particles;
    ParticleSystem.MainModule mainModule;

    void Start()
    {
        ps = GetComponent<ParticleSystem>();
        mainModule = ps.main;
    }

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        int maxParticles = mainModule.maxParticles;
        // The buffer is only reallocated when it is missing or smaller than the current cap.
        if (particles == null || particles.Length < maxParticles)
        {
            particles = new ParticleSystem.Particle[maxParticles];
        }

        int count = ps.GetParticles(particles);
        // The pull has a fixed size of Force per second whatever the distance.
        var force = Time.deltaTime * Force;

        // In Custom simulation space neither branch runs, so particles are pulled toward the
        // origin.
        var target_position = Vector3.zero;
        if (mainModule.simulationSpace == ParticleSystemSimulationSpace.Local)
        {
            target_position = transform.InverseTransformPoint(target.position);
        }

        if (mainModule.simulationSpace == ParticleSystemSimulationSpace.World)
        {
            target_position = target.position;
        }
        
        for (int i = 0; i < count; i++)
        {
            // Normalize returns zero for a particle sitting exactly on the target, so it gets no
            // push.
            var vdif = Vector3.Normalize(target_position - particles[i].position) * force;
            particles[i].velocity += vdif;
        }

        ps.SetParticles(particles, count);
    }
}
