/*
 * Kills the current player through the app manager's player status when something touches this
 * body, using one of three inspector modes: any contact, contact only with a collider under the
 * player entity's transform, or contact while this body moves downward faster than a threshold.
 * Collision and trigger callbacks run the same checks, except that the trigger path has no
 * player-only branch, so in that mode trigger overlaps do nothing.
 */
using UnityEngine;

namespace brivatia
{
    [RequireComponent(typeof(Rigidbody))]
    public class DeathColliderTrigger : MonoBehaviour
    {
        public enum eDeathTriggerType
        {
            FALLING,
            ON_CONTACT,
            ON_CONTACT_WITH_PLAYER,
        };

        public eDeathTriggerType m_DeathTriggerType = eDeathTriggerType.ON_CONTACT;
        /// <summary>
        /// Only read in FALLING mode and compared with this body's downward speed in units per
        /// second; for example, velocity.y of -0.5 gives 0.5, which is above 0.3 and kills.
        /// </summary>
        [ConditionalEnumHide("m_DeathTriggerType", (int)eDeathTriggerType.FALLING)]
        public float m_FallSpeedThreshold = 0.3f;

        private Rigidbody m_ColliderBody;

        private void Awake()
        {
            // Cached once here; the RequireComponent attribute on the class ensures the object has
            // a Rigidbody to find.
            m_ColliderBody = GetComponent<Rigidbody>();
        }

        void OnCollisionEnter(Collision collision)
        {
            if (m_DeathTriggerType == eDeathTriggerType.ON_CONTACT)
            {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
            }
            else if (m_DeathTriggerType == eDeathTriggerType.ON_CONTACT_WITH_PLAYER)
            {
                // Until the manager reports the game and main player as ready, contacts in this
                // mode are ignored rather than checked.
                if (AppManagerSomerville.IsGameAndMainPlayerReady)
                {
                    Transform playerTransform = AppManagerSomerville.Helper_PlayerEntity.transform;
                    Transform collisionTrans = collision.collider.transform;

                    // IsChildOf is also true when the collider sits on the player transform
                    // itself, so both the player root and any of its descendants count.
                    if (collisionTrans.IsChildOf(playerTransform))
                    {
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
                    }
                }
            }
            else if (m_DeathTriggerType == eDeathTriggerType.FALLING)
            {
                // This tests the downward y speed against the threshold, so only a body falling
                // fast enough passes it.
                if (-m_ColliderBody.velocity.y > m_FallSpeedThreshold)
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
                }
            }

        }

        void OnTriggerEnter(Collider other)
        {
            //NOTE: fall death not affected by player tags
            if (m_DeathTriggerType == eDeathTriggerType.ON_CONTACT)
            {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
            }
            else if (m_DeathTriggerType == eDeathTriggerType.FALLING)
            {
                // The speed is this body's own velocity, not the velocity of the collider that
                // entered.
                if (-m_ColliderBody.velocity.y > m_FallSpeedThreshold)
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
                }
            }
        }
    }
}
