using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Custom Attribute that can be used to add an "inspectornote" value to a Unity serialized property displayed in the inspector.
    /// Label fields can be documented using this attribute to display information above the serialized field displayed.
    /// Remarks: additional information can be found here: https://docs.unity3d.com/ScriptReference/PropertyAttribute.html
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = true)]
    public class InspectorNoteAttribute : PropertyAttribute
    {
        // the value for the note displayed on the property field
        public string inspectorNote = string.Empty;

        /// <summary>
        /// The text is stored as given; null or empty is accepted and passed on unchanged.
        /// </summary>
        public InspectorNoteAttribute(string _inspectorNote)
        {
            inspectorNote = _inspectorNote;
        }
    }
}
