using System;
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Limits a ComponentGuidReference field to components of the given type.
    /// </summary>
    public class ComponentGuidTypeAttribute : PropertyAttribute
    {
        public readonly Type componentType;

        public ComponentGuidTypeAttribute(Type componentType)
        {
            this.componentType = componentType;
        }
    }

    /// <summary>
    /// Limits the items of a ComponentGuidReferenceArray field to components of the given type.
    /// </summary>
    public class ComponentGuidArrayTypeAttribute : PropertyAttribute
    {
        public readonly Type componentType;

        public ComponentGuidArrayTypeAttribute(Type componentType)
        {
            this.componentType = componentType;
        }
    }
}
