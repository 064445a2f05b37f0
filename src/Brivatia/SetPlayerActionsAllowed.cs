/*
 * Sets one player action flag in the current player status once the game is ready. By default it
 * then disables itself. If inverseOnDisable is set, being disabled in any other way applies the
 * opposite value.
 */
using UnityEngine;

namespace brivatia
{
    public class SetPlayerActionsAllowed : MonoBehaviour
    {
        public PlayerStatus.ePlayerAction action = PlayerStatus.ePlayerAction.PlayerInput;
        public bool isAllowed = true;

        [Space]
        public bool disableWhenDone = true;
        public bool inverseOnDisable = false;

        private bool disabledWhenDone = false;

        /// <summary>
        /// Builds a name such as "SetAction[PlayerInput]:Disabled" and applies it only to unnamed
        /// or default-named objects, or to ones already containing "SetAction" that differ from it.
        /// </summary>
        private void OnValidate()
        {
            if (UnityUtils.CanValidateObjectNow(gameObject))
            {
                string name = $"SetAction[{action.ToString()}]:{(this.isAllowed ? "Enabled" : "Disabled")}";
                if (string.IsNullOrEmpty(this.name) || this.name == "GameObject" || (this.name != name && this.name.Contains("SetAction")))
                {
                    this.name = name;
                }
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Tries every frame until the game is ready. With disableWhenDone off, it reapplies
            // the flag on every ready frame.
            DoAction();
        }

        private void DoAction()
        {
            if (AppManagerSomerville.IsGameReady)
            {
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(action, isAllowed);

                if (disableWhenDone)
                {
                    disabledWhenDone = true;
                    this.enabled = false;
                }
            }
        }

        void OnDisable() {
            // Runs on every disable except the self-disable after the action when
            // disableWhenDone is set, which would otherwise reverse it at once.
            if(inverseOnDisable && !disabledWhenDone)
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.SetActionAllowed(action, !isAllowed);
            // Reset so that a later disable, after the component is re-enabled, is handled
            // normally.
            disabledWhenDone = false;
        }
    }
}
