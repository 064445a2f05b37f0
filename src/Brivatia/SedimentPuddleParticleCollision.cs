/*
 * For each collision the sibling ParticleSystem reports against another object, adds a fixed
 * amount of sediment to puddles within a radius of each contact point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Brivatia
{
    public class SedimentPuddleParticleCollision : MonoBehaviour
    {
        [Tooltip("Amount of sediment to add to puddles when particle collisions occur nearby. Higher values add more sediment")]
        public float amountAddedToPuddlePerCollision = 1f;

        [Tooltip("The radius around the collision to search for sediment puddles to add sediment to")]
        public float collisionRadiusToAdd = 0.25f;


        private ParticleSystem ps;
        private List<ParticleCollisionEvent> particleCollisionEvents;

        private void Start()
        {
            ps = GetComponent<ParticleSystem>();
            // Reused across calls so GetCollisionEvents can fill it instead of a new list each
            // time.
            particleCollisionEvents = new List<ParticleCollisionEvent>(16);
        }

        private void OnParticleCollision(GameObject other)
        {
            // The returned count, not the list size, bounds the loop.
            var collisionCount = ps.GetCollisionEvents(other, particleCollisionEvents);

            for (var i = 0; i < collisionCount; i++)
            {
                EnvironmentalSedimentSystem.AddSedimentToPuddle(
                    particleCollisionEvents[i].intersection,
                    collisionRadiusToAdd,
                    amountAddedToPuddlePerCollision);
            }
        }
    }
}
