/*
 * Caps or restores the player character's walk and run speed by writing speed multipliers and a
 * transition time onto it. Depending on action, it applies the cap while enabled, applies it once,
 * or clears it. isTriggered makes Update retry each frame until the game and the player are ready,
 * then stop. Disabling restores both multipliers to 1 for SetWhilstActive, or whenever
 * clearOnDisabled is set.
 */
using UnityEngine;

namespace brivatia
{
    public class PlayerControllerOverrides : MonoBehaviour
    {
        public enum eAction
        {
            SetWhilstActive,
            SetOverride,
            ClearOverride
        }

        [Range(0, 1.5f)] public float targetMaxSpeed = 0.75f;

        public bool clearOnDisabled = true;

        public eAction action;

        [Range(0, 10)] public float transitionTimeInSeconds = 0;
        [Range(0, 10)] public float OnDisabledTransitionTimeInSeconds = 0;

        bool isTriggered = false;

        /// <summary>
        /// Unity calls this when the component is reset in the editor; only these two fields return
        /// to their defaults.
        /// </summary>
        public void Reset()
        {
            targetMaxSpeed = 0.75f;
            transitionTimeInSeconds = 0;
        }

        private void OnDisable()
        {
            if (action == eAction.SetWhilstActive || clearOnDisabled)
            {
                ResetPlayerControlOverride(OnDisabledTransitionTimeInSeconds);
            }
        }

        void OnEnable()
        {
            // Re-arms the component so Update applies the action again after each enable.
            isTriggered = false;
            if (action == eAction.SetWhilstActive)
            {
                DoPlayerControlOverride();
            }
        }
    
        void DoPlayerControlOverride()
        {
            if (AppManagerSomerville.IsGameReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null)
            {
                // Snaps the target to the character's closest valid speed and writes it back into
                // the field, so later applications reuse the snapped value; 0 stays 0.
                targetMaxSpeed = (targetMaxSpeed > 0)?AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.GetClosestValidSpeed(targetMaxSpeed):0;

                float runSpeed = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase._runTargetSpeed;

                // The multiplier is a ratio of the run speed: a target of 0.75 with a run speed of
                // 1.5 gives 0.5 for both walking and running. A run speed of 0 gives 0 instead of
                // dividing by zero.
                float newValue = (runSpeed == 0) ? 0 : targetMaxSpeed / runSpeed;

                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefWalkSpeedMultiplier = newValue;
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefRunSpeedMultiplier = newValue;
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefTransitionTime = transitionTimeInSeconds;

                isTriggered = true;
            }
        }

        void ResetPlayerControlOverride(float transitionTime)
        {
            if (AppManagerSomerville.IsGameReady && AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase != null)
            {
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefWalkSpeedMultiplier = 1;
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefRunSpeedMultiplier = 1;
                AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase.userdefTransitionTime = transitionTime;

                // Marks the action done so Update stops retrying it.
                isTriggered = true;
            }
        }

        private void Update()
        {
            // This runs only while nothing has applied yet, which covers a game or player that was
            // not ready when the component was enabled.
            if (isTriggered == false)
            {
                switch (action)
                {
                    case eAction.SetWhilstActive:
                    {
                        DoPlayerControlOverride();
                        break;
                    }
                    case eAction.SetOverride:
                    {
                        DoPlayerControlOverride();
                        break;
                    }
                    case eAction.ClearOverride:
                    {
                        ResetPlayerControlOverride(transitionTimeInSeconds);
                        break;
                    }
                }
            }
        }
    }
};
