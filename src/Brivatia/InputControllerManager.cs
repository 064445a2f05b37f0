/*
 * Chooses which child input scheme (InputControllerSomerville) is active and forwards the
 * per-frame update and late-update calls to it and to the optional combo manager. OnStart gathers
 * the child schemes once, picks one, then starts the combo manager. Each OnUpdate re-checks the
 * preferred controller id before updating. The id is the on-screen joystick id when that flag is
 * set, otherwise the first non-empty joystick name. The first scheme compatible with that id wins,
 * and the scheme at index 0 is the fallback.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class InputControllerManager : MonoBehaviour
    {
        /// <summary>
        /// Returned as the controller id when useOnScreenJoystick is set, so a scheme must accept
        /// this exact string to be chosen in that mode.
        /// </summary>
        public string onScreenJoystickId = "on_screen_joystick";
        public bool useOnScreenJoystick = false;
        bool playerControlAllowed = true;
        /// <summary>
        /// Filled in hierarchy order by OnStart. Order matters because FindController returns the
        /// first compatible scheme and index 0 is the fallback.
        /// </summary>
        private List<InputControllerSomerville> allControlSchemes = new List<InputControllerSomerville>();
        public GameInputComboManager comboManager;
        public InputControllerSomerville currentInputController;
        [Header("Axis Settings")]
        public float whenControllerIntendsFast = 0.7f;
        public float whenControllerIntendsIdle = 0.02f;
        public float whenControllerIntendsUp = 0.5f;
        public float whenControllerConsideredFastMovementPerFrame = 0.25f;
        public List<InputControllerSomerville.eControlType> showMeTheseInputs;

        /// <summary>
        /// Returns a value just above the idle threshold: with the defaults this is 0.02 + 0.001 =
        /// 0.021.
        /// </summary>
        public float GetWalkInput()
        {
            return whenControllerIntendsIdle + 0.001f;
        }

        /// <summary>
        /// Must run before OnUpdate. At least one child scheme is required, since SetupControllers
        /// falls back to index 0.
        /// </summary>
        public void OnStart()
        {
            InputControllerSomerville[] components = GetComponentsInChildren<InputControllerSomerville>();

            foreach (InputControllerSomerville childControl in components)
            {
                allControlSchemes.Add(childControl);
            }

            SetupControllers();

            if (comboManager)
            {
                comboManager.OnStart();
            }
        }

        public void OnUpdate(float elapsed)
        {
            CheckControlsChanged(elapsed);

            if (comboManager)
            {
                comboManager.OnUpdate(elapsed);
            }

            if (currentInputController)
            {
                currentInputController.OnUpdate(elapsed);
            }
        }

        /// <summary>
        /// Unity calls LateUpdate after every Update in the frame, so the scheme's snapshot taken
        /// here becomes the last-frame state for the next frame's press and release tests.
        /// </summary>
        private void LateUpdate()
        {
            if (currentInputController)
            {
                currentInputController.OnLateUpdate();
            }
        }

        public void SetPlayerControl(bool enabled)
        {
            playerControlAllowed = enabled;
        }

        public bool IsPlayerControlAllowed
        {
            get { return playerControlAllowed; }
        }

        private void SetupControllers()
        {
            string controllerId = GetBestControllerUnityName();

            // The old scheme is switched off even if it is picked again; the call at the end
            // switches it back on.
            if (currentInputController)
            {
                // Turn off last controller
                currentInputController.OnSetActive(false);
            }

            InputControllerSomerville target = FindController(controllerId);

            if (target)
            {
                currentInputController = target;
            }
            else
            {
                currentInputController = allControlSchemes[0];
            }

            if(currentInputController)
            {
                currentInputController.OnSetActive(true);
            }

            DebugManager.PostMessage(
                        string.Format("Control set to {0}",
                            currentInputController ? currentInputController.name : "none"));
        }

        private InputControllerSomerville FindController(string controllerId)
        {
            foreach (InputControllerSomerville cs in allControlSchemes)
            {
                if (cs.IsCompatibleWithController(controllerId))
                {
                    return cs;
                }
            }

            return null;
        }

        private string GetBestControllerUnityName()
        {
            if(useOnScreenJoystick)
            {
                return onScreenJoystickId;
            }

            // Unity can report empty names for disconnected slots, which the loop skips. Null
            // means no named joystick.
            string[] joystickNames = Input.GetJoystickNames();

            foreach (string name in joystickNames)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs every OnUpdate. It returns early while the current scheme still accepts the
        /// preferred id. With no named joystick the id is null, and the current scheme is kept.
        /// </summary>
        private void CheckControlsChanged(float elapsed)
        {
            string idealController = GetBestControllerUnityName();

            if(currentInputController != null && 
                currentInputController.IsCompatibleWithController(idealController))
            {
                return;
            }

            if (!string.IsNullOrEmpty(idealController))
            {
                InputControllerSomerville target = FindController(idealController);
                if (target == null)
                {
                    // Uses the same fallback as SetupControllers, so the comparison below only
                    // triggers a rebuild when the chosen scheme would really differ.
                    target = allControlSchemes[0];
                }
                if (target != currentInputController)
                {
                    SetupControllers();
                }
            }
        }
    }
}
