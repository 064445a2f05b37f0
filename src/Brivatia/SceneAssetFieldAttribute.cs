using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Custom Attribute for attributing a Serialized field to be able to select scene files through the inspector field.
    /// Remarks: additional information can be found here: https://docs.unity3d.com/ScriptReference/PropertyAttribute.html
    /// usage: [SceneAssetField] public string nameOfScene;
    /// </summary>
    public class SceneAssetFieldAttribute : PropertyAttribute
    {
        /// <summary>
        /// Carries no data; it only marks a string field so the inspector can offer scene
        /// selection.
        /// </summary>
        public SceneAssetFieldAttribute(){}
    }
}
