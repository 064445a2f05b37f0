/*
 * Each physics step records this body's position, rotation and velocity, and the collision
 * callbacks read those values back when a collider under the player's transform touches the body.
 * On such contact the body is put back at the recorded pose, moved on by one step of recorded
 * velocity, and stopped. The player is then shifted along the first contact's normal by the
 * contact separation. Unity runs FixedUpdate before it sends collision callbacks, so the cache
 * holds the pose from before the contact.
 */
namespace brivatia
{
    using UnityEngine;

    [RequireComponent(typeof(Rigidbody))]
    public class DraggablePlayerCollisionResolve : MonoBehaviour
    {
        private EntityPlayer m_PlayerEntity = null;
        private Rigidbody m_Body = null;
        private Vector3 m_CachedVelocity = Vector3.zero;
        private Vector3 m_CachedPosition = Vector3.zero;
        private Quaternion m_CachedRotation = Quaternion.identity;

        void Awake()
        {
            m_Body = GetComponent<Rigidbody>();
        }

        void FixedUpdate()
        {
            if (m_PlayerEntity == null)
            {
                // The lookup is retried every step until the player entity exists, so contacts
                // before then are ignored.
                m_PlayerEntity = AppManagerSomerville.Helper_PlayerEntity;
            }
            m_CachedPosition = transform.position;
            m_CachedRotation = transform.rotation;
            m_CachedVelocity = m_Body.velocity;
        }

        private void MovePlayerEntityOnCollision(Collision collision)
        {
            if (m_PlayerEntity && collision.collider.transform.IsChildOf(m_PlayerEntity.transform))
            {
                // With a recorded position (0,0,0), a velocity (2,0,0) and a fixedDeltaTime of
                // 0.02, the body is placed at (0.04,0,0), as if the contact had not slowed it.
                transform.position = m_CachedPosition + m_CachedVelocity * Time.fixedDeltaTime;
                transform.rotation = m_CachedRotation;
                m_Body.velocity = Vector3.zero;
                m_Body.angularVelocity = Vector3.zero;

                ContactPoint contact = collision.GetContact(0);
                Vector3 normal = contact.normal;
                
                // The offset's length equals the magnitude of the first contact's separation, and
                // the sign of the separation decides its direction along the normal.
                m_PlayerEntity.MoveToNewPosition(m_PlayerEntity.transform.position + normal.normalized * contact.separation * 1.0f, false);
            }
        }

        void OnCollisionEnter(Collision collision)
        {
            MovePlayerEntityOnCollision(collision);
        }

        void OnCollisionStay(Collision collision)
        {
            MovePlayerEntityOnCollision(collision);
        }
    }
}
