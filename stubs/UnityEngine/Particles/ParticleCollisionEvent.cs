// Stands in for the Unity engine (UnityEngine.ParticleCollisionEvent, UnityEngine.ParticlePhysicsExtensions):
// particles collide with nothing in the empty world, so a system reports no collision events.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        private Vector3 intersectionValue;
        private Vector3 velocityValue;
        private Component colliderComponentValue;

        public Vector3 intersection { get { return intersectionValue; } }

        public Vector3 velocity { get { return velocityValue; } }

        public Component colliderComponent { get { return colliderComponentValue; } }
    }

    public static class ParticlePhysicsExtensions
    {
        public static int GetCollisionEvents(this ParticleSystem ps, GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }
    }
}
