/*
 * Runs a blinking hazard that switches on and off every activeOnOffPeriod seconds, showing
 * enabledWhenActive only while on. While on, and once the game and main player are ready, it tests
 * the player's position against collisionZone. The first time the player is inside, it triggers
 * the APC light death animation aimed from deathBeamPosition.
 */
using UnityEngine;


namespace brivatia
{
    public class FakeAPCDeathZone : MonoBehaviour
    {
        public ZoneBase collisionZone;
        public Transform deathBeamPosition;
        public GameObject enabledWhenActive;

        public bool startDisabled = true;
        public float activeOnOffPeriod = 2f;


        bool is_active = true;
        bool hasHitTarget = false;
        float timer = 0f;

        bool initialised = false;


        void Update()
        {
            if (!initialised)
            {
                // startDisabled sets the initial state on the first Update.
                initialised = true;
                is_active = !startDisabled;
            }

            float elapsed = Time.deltaTime;
            OnUpdate(elapsed);
        }

        void OnUpdate(float elapsed)
        {
            timer += elapsed;
            if (timer >= activeOnOffPeriod)
            {
                // Resetting to 0 drops any overshoot; with a period of 2 the hazard is on for
                // about 2 s, then off for about 2 s.
                timer = 0;
                is_active = !is_active;
            }
            Utils.EnsureActive(enabledWhenActive, is_active);

            if (!is_active)
                return;

            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
                return;

            Vector3 targetPosition = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            // hasHitTarget is only ever set, so the death is triggered once per component.
            if (!hasHitTarget)
            {
                DoHitCheck(targetPosition);
            }
        }

        void DoHitCheck(Vector3 targetPosition)
        {
            if (!collisionZone)
                return;

            if (collisionZone.IsInside(targetPosition))
            {
                hasHitTarget = true;

                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.DelayPlayerDeathViaAnimationTrigger(
                    PlayerStatus.ePlayerDeathAnimation.APCLight,
                    true,
                    deathBeamPosition.position);
            }
        }
    }

}
