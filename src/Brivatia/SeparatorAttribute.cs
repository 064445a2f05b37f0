using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Custom Attribute that can be used to display a line in the inspector above the inspector field / variable representing the Serializable Field.
    /// Remarks: additional information can be found here: https://docs.unity3d.com/ScriptReference/PropertyAttribute.html
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true)]
    public class SeparatorAttribute : PropertyAttribute
    {
        /// <summary>
        /// Carries no data; its presence alone asks for a line above the field.
        /// </summary>
        public SeparatorAttribute() { }
    }
}
