/*
 * Base class for NPC interactions. StartInteraction records the entity and sets the running flag,
 * OnUpdate forwards to UpdateInteraction only while running, and EndInteraction or
 * ResetInteraction clear the flag. Subclasses may override IsOver and IsLoopingBehaviour.
 */
using UnityEngine;

namespace brivatia
{
    public abstract class NPCInteraction : SpawnableItem
    {
        private bool isRunning;
        /// <summary>
        /// Not cleared when the interaction ends; subclasses read it inside their EndInteraction
        /// overrides.
        /// </summary>
        protected EntityBase interactingEntity;

        public abstract void UpdateInteraction(float deltaTime);

        public virtual void StartInteraction(EntityBase entity)
        {
            isRunning = true;
            interactingEntity = entity;
        }

        public virtual void ResetInteraction()
        {
            isRunning = false;
        }

        public virtual bool IsOver(EntityBase entity)
        {
            return !isRunning;
        }

        public void OnUpdate(float deltaTime)
        {
            if (isRunning)
            {
                UpdateInteraction(deltaTime);
            }
        }

        public virtual void EndInteraction()
        {
            isRunning = false;
        }

        public virtual bool IsLoopingBehaviour()
        {
            return false;
        }
    }
}
