// Stands in for the Unity engine (UnityEngine.ParticleSystem): play state, module settings and particles kept;
// the particles are not simulated (they do not move, age or die), nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ParticleSystem : Component
    {
        private bool playing;
        private bool paused;
        private bool emitting;
        private readonly List<Particle> particles = new List<Particle>();

        // The kept settings that the module handles read and write, with Unity's defaults for a new system.
        internal float mainDuration = 5f;
        internal MinMaxCurve mainStartLifetime = 5f;
        internal MinMaxCurve mainStartSpeed = 5f;
        internal MinMaxCurve mainStartSize = 1f;
        internal MinMaxCurve mainStartRotationX = 0f;
        internal MinMaxCurve mainStartRotationY = 0f;
        internal MinMaxCurve mainStartRotationZ = 0f;
        internal float mainSimulationSpeed = 1f;
        internal MinMaxGradient mainStartColor = new Color(1f, 1f, 1f, 1f);
        internal int mainMaxParticles = 1000;
        internal ParticleSystemSimulationSpace mainSimulationSpace = ParticleSystemSimulationSpace.Local;
        internal bool emissionEnabled = true;
        internal MinMaxCurve emissionRateOverTime = 10f;
        internal MinMaxCurve emissionRateOverDistance = 0f;
        internal ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        internal float shapeRadius = 1f;
        internal Mesh shapeMesh;
        internal MeshRenderer shapeMeshRenderer;
        internal SkinnedMeshRenderer shapeSkinnedMeshRenderer;
        internal Texture2D shapeTexture;
        internal int shapeTextureUVChannel;
        internal bool sizeOverLifetimeEnabled;

        public MainModule main { get { return new MainModule(this); } }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public ShapeModule shape { get { return new ShapeModule(this); } }

        public SizeOverLifetimeModule sizeOverLifetime { get { return new SizeOverLifetimeModule(this); } }

        public bool isPlaying { get { return playing && !paused; } }

        public bool isEmitting { get { return emitting && !paused; } }

        public bool isStopped { get { return !playing && !paused; } }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.playing = true;
                system.emitting = true;
                system.paused = false;
            }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (system.playing)
                {
                    system.paused = true;
                }
            }
        }

        // Stopping ends emission and playback; with StopEmittingAndClear the particles go too, otherwise they
        // stay (nothing ages them here).
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                // Unity keeps isPlaying true after StopEmitting until the remaining particles die;
                // here it turns false at once, even while particles are kept.
                system.playing = false;
                system.emitting = false;
                system.paused = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                {
                    system.particles.Clear();
                }
            }
        }

        public void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < mainMaxParticles; i++)
            {
                particles.Add(NewParticle());
            }
        }

        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && particles.Count < mainMaxParticles; i++)
            {
                Particle particle = NewParticle();
                emitParams.ApplyTo(ref particle);
                particles.Add(particle);
            }
        }

        // Nothing is simulated: a restart drops the particles, and the system is left paused, as Unity leaves it.
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                if (restart)
                {
                    system.particles.Clear();
                }
                system.playing = true;
                system.emitting = true;
                system.paused = true;
            }
        }

        public int GetParticles(Particle[] destination)
        {
            if (destination == null)
            {
                return 0;
            }
            int count = System.Math.Min(destination.Length, particles.Count);
            for (int i = 0; i < count; i++)
            {
                destination[i] = particles[i];
            }
            return count;
        }

        public void SetParticles(Particle[] source, int size)
        {
            particles.Clear();
            if (source == null)
            {
                return;
            }
            int count = System.Math.Min(System.Math.Min(size, source.Length), mainMaxParticles);
            for (int i = 0; i < count; i++)
            {
                particles.Add(source[i]);
            }
        }

        // The kept particles, for the particle jobs.
        internal List<Particle> KeptParticles { get { return particles; } }

        private Particle NewParticle()
        {
            Particle particle = new Particle();
            particle.position = mainSimulationSpace == ParticleSystemSimulationSpace.World ? transform.position : Vector3.zero;
            // Unity starts a particle at its start speed along the emission shape; this stub
            // ignores startSpeed and the shape, so every particle starts at rest.
            particle.velocity = Vector3.zero;
            particle.startLifetime = mainStartLifetime.constant;
            particle.remainingLifetime = particle.startLifetime;
            particle.startColor = mainStartColor.color;
            return particle;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren)
            {
                return new ParticleSystem[] { this };
            }
            List<ParticleSystem> systems = new List<ParticleSystem>();
            systems.Add(this);
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>())
            {
                if (child != null && child != this)
                {
                    systems.Add(child);
                }
            }
            return systems;
        }
    }
}
