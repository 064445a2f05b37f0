/*
 * Watches the player while they stand within activationDistance of this object. Once their current
 * stick input has pointed near a required direction for long enough, it turns listed objects on or
 * off, fires events and stops watching. While input is held toward the target, the player's
 * PlayerInput action can be switched off. It is restored when the input drops, when the component
 * is disabled, or by activation according to AllowChargingAfterActivation. OnEnable re-arms the
 * component, so a re-enabled activator can fire again.
 */
using System.Collections.Generic;

using UnityEngine;

namespace brivatia
{
    public class PlayerInputObjectActivator : MonoBehaviour
    {
        [Header("Player input required")]
        public Vector2 inputDirectionRequired = new Vector2();
        [Range(0f, 1f)]
        public float minInputRequired = 0.1f;
        [Range(0f, 180f)]
        public float inputTolerance = 15f;
        public float inputTimeRequired = 0f;

        [Header("Valid input when player with distance to this game object")]
        public float activationDistance = 1f;

        [Header("Blocking input")]
        public bool AllowChargingDuringActivation = true;
        public bool AllowChargingAfterActivation = true;

        [Header("Objects")]
        public List<GameObject> activateGameObjects = new List<GameObject>();
        public List<GameObject> deactivateGameObjects = new List<GameObject>();

        [Header("Events")]
        public List<EventData> sendEventsWhenActivated = new List<EventData>();

        bool activated = false;
        float inputCriteriaMetForDuration = 0f;        

        private void OnEnable()
        {
            activated = false;
            inputCriteriaMetForDuration = 0f;
        }

        /// <summary>
        /// A disable in mid-hold would otherwise leave PlayerInput switched off, since Update no
        /// longer runs to restore it.
        /// </summary>
        private void OnDisable()
        {
            if (!activated && inputCriteriaMetForDuration > 0f && !AllowChargingDuringActivation)
                SetChargingAllowed(true);
            activated = false;
            inputCriteriaMetForDuration = 0f;
        }

        void Update()
        {
            if (!activated)
            {
                bool InputCriteriaMet = false;

                if (AppManagerSomerville.IsGameReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null
                    && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround))
                {
                    // Squared distances are compared to avoid a square root; with
                    // activationDistance 1, a player 0.9 away passes (0.81 <= 1).
                    if (Vector3.SqrMagnitude(AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.OwnerPositionTracker.position - this.gameObject.transform.position) <= activationDistance * activationDistance)
                    {
                        float inputX = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetHistoricInput(0).primaryX;
                        float inputY = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetHistoricInput(0).primaryY;
                        Vector2 playerInputVector2 = new Vector2(inputX, inputY);

                        // A zero input or a zero required direction never meets the criteria,
                        // since neither gives a direction to compare.
                        if (playerInputVector2.magnitude > 0f && inputDirectionRequired.magnitude > 0f)
                        {
                            float inputAngle = Vector2.Angle(playerInputVector2.normalized, inputDirectionRequired.normalized);
                            // Both magnitude and angle must pass: with required direction (0,1)
                            // and tolerance 15, input (0.5,0.5) is strong enough at about 0.71 but
                            // is 45 degrees off, so it fails.
                            if (playerInputVector2.magnitude >= minInputRequired && Mathf.Abs(inputAngle) <= inputTolerance)
                            {
                                InputCriteriaMet = true;
                            }
                        }
                    }
                }

                if (InputCriteriaMet)
                {
                    // The check comes before time is added, so activation lands on the first
                    // qualifying frame after the accumulated time reaches inputTimeRequired; with
                    // the default 0 it fires on the first qualifying frame.
                    if (inputCriteriaMetForDuration >= inputTimeRequired)
                    {
                        SetActive();
                    }
                    else
                    {
                        inputCriteriaMetForDuration += Time.deltaTime;
                        if(!AllowChargingDuringActivation)
                            SetChargingAllowed(false);
                    }
                }
                else
                {
                    // Any break in qualifying input resets the timer to zero, so the hold must be
                    // continuous.
                    if(inputCriteriaMetForDuration > 0f)
                    {
                        inputCriteriaMetForDuration = 0f;
                        if (!AllowChargingDuringActivation)
                            SetChargingAllowed(true);
                    }
                }                
            }   
        }

        private void SetActive()
        {
            foreach(var activateGameObject in activateGameObjects)
            {
                activateGameObject.SetActive(true);
            }

            foreach (var deactivateGameObject in deactivateGameObjects)
            {
                deactivateGameObject.SetActive(false);
            }            

            foreach (var eventData in sendEventsWhenActivated)
            {
                if (eventData != null)
                {
                    EventManager.FireEvent(gameObject, eventData);
                }
            }

            // Marking the component activated stops all further checks in Update until it is
            // disabled and enabled again.
            activated = true;

            SetChargingAllowed(AllowChargingAfterActivation);
        }

        /// <summary>
        /// Writes the PlayerInput action only when its current state differs from the requested
        /// one, so the per-frame calls during a hold leave it untouched.
        /// </summary>
        private void SetChargingAllowed(bool allowed)
        {
            if(allowed && !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
            {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, true);
            }
            else
            {
                if (!allowed && AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput))
                {
                    AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, false);
                }
            }
        }
    }
}
