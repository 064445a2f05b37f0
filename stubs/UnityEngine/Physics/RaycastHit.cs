// Stands in for the Unity engine (UnityEngine.RaycastHit, UnityEngine.QueryTriggerInteraction): the result
// of a scene query. The empty world never fills one, so a hit reads as Unity's default (no collider).
namespace UnityEngine
{
    public struct RaycastHit
    {
        private Vector3 pointValue;
        private Vector3 normalValue;
        private float distanceValue;
        private Collider colliderValue;
        private int triangleIndexValue;
        private Vector3 barycentricValue;
        private Vector2 textureCoord2Value;

        // A hit on a collider, as the collider ray tests report it.
        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            pointValue = point;
            normalValue = normal;
            distanceValue = distance;
            colliderValue = collider;
            triangleIndexValue = -1;
            barycentricValue = Vector3.zero;
            textureCoord2Value = Vector2.zero;
        }

        public Vector3 point
        {
            get { return pointValue; }
            set { pointValue = value; }
        }

        public Vector3 normal
        {
            get { return normalValue; }
            set { normalValue = value; }
        }

        public float distance
        {
            get { return distanceValue; }
            set { distanceValue = value; }
        }

        public Collider collider { get { return colliderValue; } }

        public Rigidbody rigidbody { get { return colliderValue != null ? colliderValue.attachedRigidbody : null; } }

        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null)
                {
                    return body.transform;
                }
                return colliderValue != null ? colliderValue.transform : null;
            }
        }

        public int triangleIndex { get { return triangleIndexValue; } }

        public Vector3 barycentricCoordinate
        {
            get { return barycentricValue; }
            set { barycentricValue = value; }
        }

        /// <summary>
        /// Always zero here; Unity reads it from the hit MeshCollider's mesh.
        /// </summary>
        public Vector2 textureCoord2 { get { return textureCoord2Value; } }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }
}
