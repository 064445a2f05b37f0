/*
 * Punishes the main player for standing in an LOSDetector beam. Each frame it tests the player's
 * position raised by each detect height and counts time while any of them is seen. After
 * timeInBeamTillPlayerLosesInput the player's input is blocked. After timeInBeamTillPlayerKilled
 * the player is killed, either directly or through the APC light death animation, and the
 * component then disables itself.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LOSDetectorKiller : MonoBehaviour
    {
        public LOSDetector lOSDetector;

        public bool triggerAPCDeathAnim = true;
        public float timeInBeamTillPlayerLosesInput = 0.5f;
        public float timeInBeamTillPlayerKilled = 1f;

        /// <summary>
        /// Offsets added to the player's world Y; the first height that is detected stops the scan.
        /// </summary>
        public List<float> detectHeights = new List<float>() { 0.9f};

        float targetDetectedCounter;
        void Update()
        {
            float deltaTime = Time.deltaTime;
            bool detected = false;

            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            if (lOSDetector && !AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.HasMainPlayerDied())
            {
                for (int i = 0; i < detectHeights.Count; i++)
                {
                    Vector3 start = AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
                    start.y += detectHeights[i];

                    Vector3 rayEnd;
                    if (lOSDetector.IsDetected(start, out rayEnd))
                    {
                        detected = true;
                        break;
                    }
                }
            }

            if (detected)
            {
                targetDetectedCounter += deltaTime;

                // With the debug immortality setting on, the counter still rises but nothing
                // happens to the player.
                if (!HelperEditorSettings.DebugPlayerIsImmortal)
                {   
                    // With the defaults of 0.5 and 1, input stops after half a second in the beam
                    // and death follows half a second later; both checks run on every later frame.
                    if (targetDetectedCounter >= timeInBeamTillPlayerLosesInput)
                    {
                        AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, false);
                    }

                    if (targetDetectedCounter >= timeInBeamTillPlayerKilled)
                    {
                        if (triggerAPCDeathAnim == false)
                        {
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.KillPlayerWithDamage();
                        }
                        else
                        {
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.DelayPlayerDeathViaAnimationTrigger(PlayerStatus.ePlayerDeathAnimation.APCLight,true, transform.position);
                        }

                        this.enabled = false;
                    }
                }
            }

            else 
            {
                // Leaving the beam only resets the counter; this method does not re-allow input.
                targetDetectedCounter = 0;
            }
        }
    }
}
