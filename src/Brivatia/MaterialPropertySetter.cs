/*
 * Gives the listed renderers one shared copy of originalMaterial with a float property set on it.
 * Editing the value therefore changes only these renderers, not the original asset. OnEnable
 * builds and assigns the copy, and Update writes the value again whenever it changes.
 */
using UnityEngine;

namespace brivatia
{
    public class MaterialPropertySetter : MonoBehaviour
    {
        public MeshRenderer[] meshRenderers;
        public Material originalMaterial;
        public string propertyName;
        public float value;

        private Material materialInstance;
        private float previousValue;

        void OnEnable()
        {
            materialInstance = Material.Instantiate(originalMaterial);
            materialInstance.SetFloat(propertyName, value);
            foreach (var mr in meshRenderers)
            {
                mr.sharedMaterial = materialInstance;
            }
        }

        void Update()
        {
            // The property is written on enable and afterwards only when value changes.
            if (value != previousValue)
            {
                materialInstance.SetFloat(propertyName, value);
            }
            // previousValue starts at 0, so a nonzero value is written once more on the first
            // Update.
            previousValue = value;
        }
    }
}
