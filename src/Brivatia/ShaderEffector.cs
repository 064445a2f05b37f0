/*
 * Publishes position plus radius as the global shader vector named shaderEffectorPropertyID. It
 * does so when inspector values change and when TransformChanged is called through
 * ITransformChangeListener, so it needs no per-frame update.
 */
using UnityEngine;
using Brivatia;


namespace brivatia
{
    [RequireComponent(typeof(TransformChangeDetector))]
    public class ShaderEffector : MonoBehaviour, ITransformChangeListener
    {
        public float radius = 1f;
        public string shaderEffectorPropertyID;

        public void TransformChanged()
        {
            OnValidate();
        }

        void OnValidate()
        {
            UpdateShaderProperties();
        }

        void UpdateShaderProperties()
        {
            Shader.SetGlobalVector(shaderEffectorPropertyID, new Vector4(transform.position.x, transform.position.y, transform.position.z, radius));
        }
    }
}
