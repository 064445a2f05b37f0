/*
 * Enables and disables lists of objects once the main player has died, optionally after a delay.
 * Update reads the player's death state only when the game and main player are ready. It
 * accumulates time while the player stays dead and calls DoTrigger once the delay is reached.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class GameEventTrigger : MonoBehaviour
    {
        public enum eEvent
        {
            None,
            TriggerWhenPlayerDies
        };

        public eEvent gameEvent = eEvent.TriggerWhenPlayerDies;
        public float optionalDelay = 0;
        
        public List<GameObject> itemsToEnable;
        public List<GameObject> itemsToDisable;

        void OnValidate()
        {
            // Renames a default-named object so that it can be told apart in the hierarchy.
            if (string.IsNullOrEmpty(name) || name.Equals("GameObject"))
                name = "GameEventTrigger";
        }

        void Start()
        {

        }

        float timer = 0;
        void Update()
        {
            float deltaTime = Time.deltaTime;
            bool trigger = false;

            if (gameEvent == eEvent.TriggerWhenPlayerDies)
            {
                if(AppManagerSomerville.IsGameAndMainPlayerReady)
                if (AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied())
                {
                    trigger = true;
                }
            }

            // The timer resets whenever the condition is false, so the delay must pass in one
            // unbroken stretch; with optionalDelay 2, the player must stay dead for two seconds.
            if (trigger)
            {
                timer += deltaTime;

                if (timer >= optionalDelay)
                {
                    // Disabling the component stops Update, so the trigger fires only once unless
                    // it is re-enabled.
                    this.enabled = false;

                    timer = 0;
                    DoTrigger();
                }
            }
            else
            {
                timer = 0;
            }
        }

        void DoTrigger()
        {
            for (int i = 0; i < itemsToEnable.Count; i++)
            {
                Utils.EnsureActive(itemsToEnable[i], true);
            }

            for (int i = 0; i < itemsToDisable.Count; i++)
            {
                Utils.EnsureActive(itemsToDisable[i], false);
            }
        }
    }
}
