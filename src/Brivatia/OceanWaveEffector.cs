/*
 * Sends this object's position and radius to shaders as one global vector, with the radius in w.
 * It does so whenever the object is enabled, edited or moved. Because there is a single global,
 * the last effector to update wins.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Brivatia;

namespace brivatia
{
    [ExecuteAlways, RequireComponent(typeof(TransformChangeDetector))]
    public class OceanWaveEffector : MonoBehaviour,ITransformChangeListener
    {
        public float radius;
        private void OnEnable()
        {
            OnValidate();
        }

        public void TransformChanged()
        {
            OnValidate();
        }

        private void OnValidate()
        {
            Shader.SetGlobalVector("_GLOBAL_OceanWaveEffector", new Vector4(transform.position.x, transform.position.y, transform.position.z, radius));
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
