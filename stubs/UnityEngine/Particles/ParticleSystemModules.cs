// Stands in for the Unity engine (UnityEngine.ParticleSystem.MainModule, EmissionModule, ShapeModule,
// SizeOverLifetimeModule): as in Unity each module is a handle on its system, so setting a value through a
// copy of the module changes the system's kept value.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system)
            {
                this.system = system;
            }

            /// <summary>
            /// Read-only here; Unity also lets duration be set while the system is stopped.
            /// </summary>
            public float duration { get { return system.mainDuration; } }

            public MinMaxCurve startLifetime
            {
                get { return system.mainStartLifetime; }
                set { system.mainStartLifetime = value; }
            }

            public MinMaxCurve startSpeed
            {
                get { return system.mainStartSpeed; }
                set { system.mainStartSpeed = value; }
            }

            public MinMaxCurve startRotationX
            {
                get { return system.mainStartRotationX; }
                set { system.mainStartRotationX = value; }
            }

            public MinMaxCurve startRotationY
            {
                get { return system.mainStartRotationY; }
                set { system.mainStartRotationY = value; }
            }

            public MinMaxCurve startRotationZ
            {
                get { return system.mainStartRotationZ; }
                set { system.mainStartRotationZ = value; }
            }

            public float simulationSpeed
            {
                get { return system.mainSimulationSpeed; }
                set { system.mainSimulationSpeed = value; }
            }

            public MinMaxGradient startColor
            {
                get { return system.mainStartColor; }
                set { system.mainStartColor = value; }
            }

            public int maxParticles
            {
                get { return system.mainMaxParticles; }
                set { system.mainMaxParticles = value; }
            }

            public ParticleSystemSimulationSpace simulationSpace
            {
                get { return system.mainSimulationSpace; }
                set { system.mainSimulationSpace = value; }
            }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rateOverTime
            {
                get { return system.emissionRateOverTime; }
                set { system.emissionRateOverTime = value; }
            }

            // Unity's multipliers are the curves' constants (their scalars).
            public float rateOverTimeMultiplier
            {
                get { return system.emissionRateOverTime.constant; }
                set { system.emissionRateOverTime.constant = value; }
            }

            public float rateOverDistanceMultiplier
            {
                get { return system.emissionRateOverDistance.constant; }
                set { system.emissionRateOverDistance.constant = value; }
            }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public ParticleSystemShapeType shapeType
            {
                get { return system.shapeType; }
                set { system.shapeType = value; }
            }

            public float radius
            {
                get { return system.shapeRadius; }
                set { system.shapeRadius = value; }
            }

            public Mesh mesh
            {
                get { return system.shapeMesh; }
                set { system.shapeMesh = value; }
            }

            public MeshRenderer meshRenderer
            {
                get { return system.shapeMeshRenderer; }
                set { system.shapeMeshRenderer = value; }
            }

            public SkinnedMeshRenderer skinnedMeshRenderer
            {
                get { return system.shapeSkinnedMeshRenderer; }
                set { system.shapeSkinnedMeshRenderer = value; }
            }

            public Texture2D texture
            {
                get { return system.shapeTexture; }
                set { system.shapeTexture = value; }
            }

            public int textureUVChannel
            {
                get { return system.shapeTextureUVChannel; }
                set { system.shapeTextureUVChannel = value; }
            }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal SizeOverLifetimeModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.sizeOverLifetimeEnabled; }
                set { system.sizeOverLifetimeEnabled = value; }
            }
        }
    }
}
