/*
 * A mood that eases its weight toward 1 while it is the manager's current mood and toward 0
 * otherwise, passing that weight each update to every EntityMoodData it lists. SetOwner records
 * the entity and links each data item back to this mood, which the one-shot audio data checks
 * before picking.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityMoodMode : MonoBehaviour
    {
        EntityBase owner;

        float desiredMoodWeight = 0f;
        float currentMoodWeight = 0f;
        public List<EntityMoodData> moodData;
        public void SetOwner(EntityBase _owner)
        {
            owner = _owner;
            foreach(EntityMoodData e in moodData)
            {
                e.owner = this;
            }
        }
        public EntityBase EntityOwner()
        {
            return this.owner;
        }

        public virtual void OnReset()
        {
            desiredMoodWeight = 0f;
            currentMoodWeight = 0f;
        }
 
        public virtual void OnUpdate(float elapsed, bool isActive)
        {
            desiredMoodWeight = isActive ? 1 : 0;
            currentMoodWeight = Utils.ApproachPerFrame(currentMoodWeight, desiredMoodWeight, elapsed);

            foreach (EntityMoodData e in moodData)
            {
                e.OnUpdate(elapsed, currentMoodWeight);
            }
        }
    }


}
