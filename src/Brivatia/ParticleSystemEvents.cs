using System;
using System.Collections.Generic;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Watches the particle system on its object and raises events for its particles: born and died (checked each
    /// frame) and collisions (from the particle system's collision messages). A particle is followed by its place
    /// in the system's particle array, so a longer array means particles were born and a shorter one that the last
    /// ones died. Nothing here raises the trigger events: the particle system gives no trigger particles to follow.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSystemEvents : MonoBehaviour
    {
        public struct ParticleEventInfo
        {
            /// <summary>
            /// Id of the particle while it lives; never 0.
            /// </summary>
            public uint particleUniqueId;
        }

        public event Action<ParticleEventInfo> particleBorn;
        public event Action<ParticleEventInfo> particleDied;
        public event Action<ParticleCollisionEvent> particleCollision;
        public event Action<ParticleEventInfo> particleEnteredTrigger;
        public event Action<ParticleEventInfo> particleExitedTrigger;

        private ParticleSystem _particleSystem;
        private ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[0];
        private readonly List<uint> _liveParticleIds = new List<uint>();
        private readonly List<ParticleCollisionEvent> _collisionEvents = new List<ParticleCollisionEvent>();
        private uint _nextParticleId = 1;

        private void Awake()
        {
            _particleSystem = GetComponent<ParticleSystem>();
        }

        /// <summary>
        /// Runs after the frame's updates, when the particles of the frame exist.
        /// </summary>
        private void LateUpdate()
        {
            if (!_particleSystem)
            {
                return;
            }

            int maxParticles = _particleSystem.main.maxParticles;
            if (_particles.Length < maxParticles)
            {
                _particles = new ParticleSystem.Particle[maxParticles];
            }
            int particleCount = _particleSystem.GetParticles(_particles);

            while (_liveParticleIds.Count > particleCount)
            {
                int last = _liveParticleIds.Count - 1;
                uint diedId = _liveParticleIds[last];
                _liveParticleIds.RemoveAt(last);
                particleDied?.Invoke(new ParticleEventInfo { particleUniqueId = diedId });
            }

            while (_liveParticleIds.Count < particleCount)
            {
                uint bornId = _nextParticleId++;
                if (_nextParticleId == 0)
                {
                    _nextParticleId = 1;
                }
                _liveParticleIds.Add(bornId);
                particleBorn?.Invoke(new ParticleEventInfo { particleUniqueId = bornId });
            }
        }

        private void OnParticleCollision(GameObject other)
        {
            if (!_particleSystem)
            {
                return;
            }

            int eventCount = _particleSystem.GetCollisionEvents(other, _collisionEvents);
            for (int i = 0; i < eventCount; ++i)
            {
                particleCollision?.Invoke(_collisionEvents[i]);
            }
        }
    }
}
