/*
 * Publishes an ocean shore gradient as two global shader vectors: this object's position, and a
 * point gradientDistance units along its forward axis. The vectors are recomputed on enable, on
 * inspector edits through OnValidate, and whenever TransformChanged is called; ExecuteAlways keeps
 * this running in edit mode. When the object is selected, gizmos draw the same segment.
 */
using UnityEngine;
using Brivatia;

namespace brivatia
{
    [ExecuteAlways]
    [RequireComponent(typeof(TransformChangeDetector))]
    public class OceanShoreGradientController : MonoBehaviour, ITransformChangeListener
    {
        public float gradientDistance = 100;

        void OnEnable()
        {
            OnValidate();
        }

        public void TransformChanged()
        {
            OnValidate();
        }

        void OnValidate()
        {
            var endPoint = transform.position + transform.forward * gradientDistance;
            Shader.SetGlobalVector("_GLOBAL_OceanGradientBasePoint", transform.position);
            Shader.SetGlobalVector("_GLOBAL_OceanGradientEndPoint", endPoint);
        }

        private void OnDrawGizmosSelected()
        {
            var endPoint = transform.position + transform.forward * gradientDistance;
            Gizmos.DrawSphere(transform.position, 1);
            Gizmos.DrawLine(transform.position, endPoint);
            Gizmos.DrawSphere(endPoint, 1);
        }
    }
}
