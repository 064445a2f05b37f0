/*
 * A serializable field that accepts either an NPCInteraction directly or a NamedReference, and
 * converts implicitly to the interaction.
 */
using System;
using UnityEngine;

namespace brivatia
{
    [Serializable]
    public class NPCInteractionField
    {
        [SerializeField]
        private UnityEngine.Object asset;
        
        /// <summary>
        /// Yields null when the asset is empty or of any other type.
        /// </summary>
        public static implicit operator NPCInteraction(NPCInteractionField field)
        {
            if (field.asset is NPCInteraction)
            {
                return field.asset as NPCInteraction;
            }
            else if (field.asset is NamedReference)
            {
                return (field.asset as NamedReference).GetComponentOnInstance<NPCInteraction>();
            }

            return null;
        }

        /// <summary>
        /// A null conversion result makes this call throw a NullReferenceException.
        /// </summary>
        public void StartInteraction(EntityBase entity)
        {
            ((NPCInteraction)this).StartInteraction(entity);
        }
    }
}
