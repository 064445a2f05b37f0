/*
 * Turns this interaction's colliders off after a client has held the interaction input for
 * timeToDisable, and back on after the input has been released for timeToReenable, optionally
 * requiring the client's charge power to be blue. One flag, withInputRange, drives the cycle Idle,
 * Disabling, Disabled, Enabling. Letting go during Disabling returns to Idle with nothing changed,
 * and pressing again during Enabling returns to Disabled at once.
 */
using UnityEngine;

namespace brivatia
{
    public class CharacterItemInteractionRemoveColliders : CharacterItemInteractionBase
    {
        private enum eState
        {
            Idle,
            Disabling,
            Disabled,
            Enabling
        }

        [SerializeField] private float timeToDisable = 1f;

        [SerializeField] private float timeToReenable = 1f;

        [SerializeField] private bool useBluePower;

        private eState currentState = eState.Idle;

        private float stateTimer;

        public override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);
            // The timer counts every update; SetState zeroes it only on an actual change, so each
            // wait starts when its state is entered.
            stateTimer += deltaTime;

            bool withInputRange = currentClient && HasRequiredInput(currentClient, false) && (!useBluePower || IsChargedBlue());

            switch (currentState)
            {
                case eState.Idle:
                {
                    if (withInputRange)
                    {
                        SetState(eState.Disabling);
                    }
                    
                    break;
                }

                case eState.Disabling:
                {
                    if (!withInputRange)
                    {
                        SetState(eState.Idle);
                    }
                    else if (stateTimer >= timeToDisable)
                    {
                        foreach (Collider col in colliders)
                        {
                            col.enabled = false;
                        }

                        SetState(eState.Disabled);
                    }
                   
                    break;
                }

                case eState.Disabled:
                {
                    if (!withInputRange)
                    {
                        SetState(eState.Enabling);
                    }
                    
                    break;
                }

                case eState.Enabling:
                {
                    if (withInputRange)
                    {
                        SetState(eState.Disabled);
                    }
                    else  if (stateTimer >= timeToReenable)
                    {
                        foreach (Collider col in colliders)
                        {
                            col.enabled = true;
                        }

                        SetState(eState.Idle);
                        // The client is released only here, once the colliders are back on, so the
                        // next client starts the cycle from Idle.
                        currentClient = null;
                    }
                    
                    break;
                }
            }
        }

        private void SetState(eState newState)
        {
            if (newState == currentState)
                return;

            currentState = newState;
            stateTimer = 0;
        }

        private bool IsChargedBlue()
        {
            // True only with a client whose charge power is blue.
            if(currentClient && currentClient.GetEntityComponent<EntityComponentChargePower>().currentPower == EntityComponentChargePower.Power.Blue)
                return true;
            return false;
        }
    }
}
