/*
 * Adds a collision hook to a chosen collider object and, each physics step, fires an animator
 * trigger when that hook reports contact, with a minimum gap between firings. While an optional
 * character interaction is in use, the trigger is disarmed and the animator may be switched off.
 * Player contacts count only when the player's side-obstacle data shows a hand fully engaged, or
 * when that data is unavailable. The hook's flags are cleared after every step, so each contact
 * must be reported again to count.
 */
using UnityEngine;

namespace brivatia
{
    /*this is a helper used to group colliders and have them trigger animation events on the object
    collider objects can be anywhere in the hierarchy
    */

    public class ColliderAnimationTrigger : MonoBehaviour
    {
        [Header("The game object with rigidbody collider")]
        public GameObject colliderObject;

        [SeparatorAttribute]
        [TooltipAttribute("Time in seconds to wait before allowed to trigger again")]
        public float minTimePeriodBetweenRetriggering = 1f;
        public string animatorTriggerName = "";

        [Header("Character Interaction (optional)")]
        public CharacterItemInteractionBase interaction;

        [Header("Animation to trigger on animator")]
        public Animator animator;
        public bool animatorDisabledWhenInteracting = true;

        float timer;
        bool triggered;
        bool eventTriggeredState;
        private CollisionTriggerHook triggerHook;
        EntityComponentFeatureDetector playerFeatureDetector;
        private void Start()
        {
            if (!colliderObject)
                colliderObject = gameObject;

            // The hook goes on the collider object, which may be anywhere in the hierarchy, and is
            // read and cleared from here.
            triggerHook = colliderObject.AddComponent<CollisionTriggerHook>();
        }

        void FixedUpdate()
        {
            triggered = triggerHook.triggered;

            //trigger animation and set the back to false
            if (interaction && interaction.IsInUse)
            {
                eventTriggeredState = false;
                animator.enabled = !animatorDisabledWhenInteracting;
            }
            else
            {
                animator.enabled = true;
                // eventTriggeredState latches after a firing, so continuous contact fires once; it
                // clears when contact stops or during interaction.
                if (!eventTriggeredState && triggered && timer > minTimePeriodBetweenRetriggering)
                {
                    if (IsTriggerValid())
                    {
                        animator.SetTrigger(animatorTriggerName);
                        timer = 0;
                        eventTriggeredState = true;
                    }
                    else
                        eventTriggeredState = false;
                }
                else if (eventTriggeredState && !triggered)
                    eventTriggeredState = false;

                // The timer runs only outside interaction, so time spent interacting does not
                // count toward the retrigger gap.
                timer += Time.fixedDeltaTime;
            }

            //reset these based on the hook
            triggered = false;
            // Clearing here means the hook must set triggered again before the next step for it to
            // count.
            triggerHook.triggered = false;
            triggerHook.otherCollider = null;
            triggerHook.otherCollision = null;
        }

        private bool IsTriggerValid()
        {
            bool isValid = true;

            if (triggerHook.otherCollider != null && triggerHook.otherCollider.gameObject.CompareTag("Player"))
            {
                if (playerFeatureDetector == null)
                {
                    if(AppManagerSomerville.Helper_PlayerEntity)
                        playerFeatureDetector = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentFeatureDetector>();
                }

                if (playerFeatureDetector == null || playerFeatureDetector.sideObstacleData == null || playerFeatureDetector.sideObstacleData.eitherHandFullyEngaged)
                {
                    isValid = true;
                }
                else
                {
                    isValid = false;
                }
            }


            return isValid;
        }
    }
}
