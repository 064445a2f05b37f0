// Stands in for the Unity engine (UnityEngine.ParticleSystem.MinMaxCurve, MinMaxGradient, Particle, EmitParams):
// plain values, kept as set.
namespace UnityEngine
{
    public partial class ParticleSystem
    {
        public struct MinMaxCurve
        {
            private float minValue;
            private float maxValue;

            public MinMaxCurve(float min, float max)
            {
                minValue = min;
                maxValue = max;
            }

            // As in Unity, the single constant and the upper of two constants are the same value.
            public float constant
            {
                get { return maxValue; }
                set { maxValue = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant, constant);
            }
        }

        public struct MinMaxGradient
        {
            private Color colorValue;

            private MinMaxGradient(Color color)
            {
                colorValue = color;
            }

            public Color color
            {
                get { return colorValue; }
                set { colorValue = value; }
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }

        /// <summary>
        /// Unity's Particle also has public startLifetime, startColor, size and rotation; here the
        /// first two are internal and the rest are absent.
        /// </summary>
        public struct Particle
        {
            private Vector3 positionValue;
            private Vector3 velocityValue;
            private float remainingLifetimeValue;
            // Set when the system emits the particle.
            internal float startLifetime;
            internal Color32 startColor;

            public Vector3 position
            {
                get { return positionValue; }
                set { positionValue = value; }
            }

            public Vector3 velocity
            {
                get { return velocityValue; }
                set { velocityValue = value; }
            }

            public float remainingLifetime
            {
                get { return remainingLifetimeValue; }
                set { remainingLifetimeValue = value; }
            }
        }

        // The overrides of one Emit call; a value left unset keeps the system's own.
        public struct EmitParams
        {
            private Vector3 positionValue;
            private bool positionSet;
            private Color32 startColorValue;
            private bool startColorSet;

            public Vector3 position
            {
                get { return positionValue; }
                set { positionValue = value; positionSet = true; }
            }

            public Color32 startColor
            {
                get { return startColorValue; }
                set { startColorValue = value; startColorSet = true; }
            }

            internal void ApplyTo(ref Particle particle)
            {
                if (positionSet)
                {
                    particle.position = positionValue;
                }
                if (startColorSet)
                {
                    particle.startColor = startColorValue;
                }
            }
        }
    }
}
