using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Feeds the base's damped driver value into particle receivers every frame.
    /// </summary>
    public class ResistanceCannonParticleDriver : ResistanceCannonDriverBase
    {
        [Header("Particles To Drive")]
        public List<ParticleSystemReceiver> particlesToDrive = new List<ParticleSystemReceiver>();

        /// <summary>
        /// Drive routine: Get the current driver value using the base and apply that driver value to particle systems
        /// </summary>
        public override void Update()
        {
            // The base must run first so currentDriverValue is fresh for this frame's particles.
            base.Update();
            ApplyValueToParticles();
        }

        /// <summary>
        /// Distribute the output value to any connected particle systems
        /// </summary>
        private void ApplyValueToParticles()
        {
            foreach (ParticleSystemReceiver receiver in particlesToDrive)
            {
                // Null entries in the list are skipped, so empty inspector slots are harmless.
                if (receiver != null)
                {
                    receiver.OnReceive(currentDriverValue);
                }
            }
        }

        public override void OnValidate()
        {
            base.OnValidate();
        }
    }
}
