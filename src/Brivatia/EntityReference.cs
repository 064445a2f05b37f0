using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Use this type for serializing references to entities.
    /// After serializing you can transparently use the reference field i.e. YourClass someField; as EntityBase e = someField;
    /// </summary>
    [System.Serializable]
    public class EntityReference
    {
        [SerializeField]
        private UnityEngine.Object asset = null;

        /// <summary>
        /// Accepts either a direct EntityBase or a NamedReference resolved to its instance.
        /// Anything else gives null.
        /// </summary>
        public static implicit operator EntityBase(EntityReference field)
        {
            var entityBase = field.asset as EntityBase;
            // The object cast skips Unity's overloaded null check, so a destroyed EntityBase still
            // returns here.
            if ((object)entityBase != null)
            {
                return entityBase;
            }
            else if (field.asset is NamedReference reference)
            {
                return reference.GetComponentOnInstance<EntityBase>(false);
            }
            return null;
        }
    }

}
