// Stands in for the Unity engine (UnityEngine.Collision, UnityEngine.ContactPoint): what a collision message
// carries. Nothing collides in the empty world, so the engine never makes one; the members read what it holds.
namespace UnityEngine
{
    public class Collision
    {
        private Collider colliderValue;
        private Vector3 relativeVelocityValue;
        private ContactPoint[] contactsValue = new ContactPoint[0];

        public Collider collider { get { return colliderValue; } }

        public Transform transform
        {
            get
            {
                Rigidbody body = colliderValue != null ? colliderValue.attachedRigidbody : null;
                if (body != null)
                {
                    return body.transform;
                }
                return colliderValue != null ? colliderValue.transform : null;
            }
        }

        public Vector3 relativeVelocity { get { return relativeVelocityValue; } }

        public int contactCount { get { return contactsValue.Length; } }

        public ContactPoint GetContact(int index)
        {
            return contactsValue[index];
        }
    }

    public struct ContactPoint
    {
        private Vector3 pointValue;
        private Vector3 normalValue;
        private float separationValue;
        private Collider thisColliderValue;
        private Collider otherColliderValue;

        public Vector3 point { get { return pointValue; } }

        public Vector3 normal { get { return normalValue; } }

        public float separation { get { return separationValue; } }

        public Collider thisCollider { get { return thisColliderValue; } }

        public Collider otherCollider { get { return otherColliderValue; } }
    }
}
