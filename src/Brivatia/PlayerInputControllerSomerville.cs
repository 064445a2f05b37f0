/*
 * Reads player input through Unity's Input System. It joins a single PlayerInput from a prefab
 * using the control scheme stored in the save data. It caches one InputAction per control type in
 * an array indexed by that type, and reads float values from those actions. SetUpInput runs from
 * the compatibility check and from every Update: it creates the player once, then switches it to
 * the saved scheme whenever the two differ. The compatibility check also chooses which UI input
 * module is enabled.
 */
using brivatia;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

namespace brivatia
{
    // The unity OS has provided default key codes, and also produced a great package that supports these
    // _ALL_ key mapping is performed in the unity editor in here
    public class PlayerInputControllerSomerville : InputControllerSomerville
    {
        public bool _useNewInputSystem = false;
        public GameObject _playerInputPrefab = null;
        public InputSystemUIInputModule _inputSystemUIInputModule = null;
        public StandaloneInputModule _standardInputModule = null;

        protected PlayerInput _playerInput = null;
        /// <summary>
        /// Indexed by the integer value of eControlType. Slots stay null for types missing from
        /// AvailableControls and for indices of 33 or more.
        /// </summary>
        protected InputAction[] _inputActions = new InputAction[33];

        protected int _currentDeviceID = -1;

        public override bool IsCompatibleWithController(string controllerId)
        {
            SetUpInput();

            bool usePlayer = false;

            // Any connected Input System device counts as compatible. With none, the standalone UI
            // module is used instead.
            usePlayer = InputSystem.devices.Count != 0;

            // Both module fields must be assigned.
            _standardInputModule.enabled = !usePlayer;
            _inputSystemUIInputModule.enabled = usePlayer;

            return usePlayer;
        }

        private void Update()
        {
            SetUpInput();
        }

        protected void SetUpInput()
        {
            if (_playerInput == null)
            {
                // The prefab is set before JoinPlayer so the joined player is created from it, as
                // player index 0 with no split-screen index and the saved scheme.
                PlayerInputManager.instance.playerPrefab = _playerInputPrefab;
                _playerInput = PlayerInputManager.instance.JoinPlayer(0, -1, AppManagerSomerville.singleton.platformManager.GetSaveManager().GetControlScheme());

                if (_playerInput != null)
                {
                    // Automatic switching is turned off so only the saved scheme applies. Later
                    // changes come through the else branch below.
                    _playerInput.neverAutoSwitchControlSchemes = true;
                    _playerInput.uiInputModule = _inputSystemUIInputModule;
                    // Kept across scene loads so the player and its actions survive.
                    GameObject.DontDestroyOnLoad(_playerInput);
                }

                if (_playerInput != null)
                {
                    for (int i = 0; i < AvailableControls.Count; ++i)
                    {
                        // Each action is looked up by its control's name in the player's action
                        // asset and stored at the control type's index.
                        int control = (int)AvailableControls[i].gameType;
                        if (control < _inputActions.Length)
                            _inputActions[control] = _playerInput.actions[AvailableControls[i].name];
                    }
                    return;
                }
            }
            else
            {
                // Checked every frame. On a mismatch, the scheme is switched using all current
                // devices.
                if (_playerInput.currentControlScheme != AppManagerSomerville.singleton.platformManager.GetSaveManager().GetControlScheme())
                {
                    var usedDevices = InputSystem.devices;
                    _playerInput.SwitchCurrentControlScheme(AppManagerSomerville.singleton.platformManager.GetSaveManager().GetControlScheme(), usedDevices.ToArray());
                }
            }
        }

        protected override float GetCurrentReading(eControlType type, out InputDefinition inputDefinition)
        {
            float value = 0;
            inputDefinition = FindInputDefinition(type);
            InputAction action = FindInputAction(type);
            if (inputDefinition != null && action != null)
            {
                switch (inputDefinition.type)
                {
                    case eInputMode.DigitalButton:
                        // so ideally we want actuated, let us check if that is supported in this device and if it isnt then use pressed - otherwise we find the whole thing only gives us actuated value
                        if (action.activeControl != null)
                            value = ((UnityEngine.InputSystem.Controls.ButtonControl)action.activeControl).isPressed ? 1 : 0;
                        else
                            value = 0;
                        break;
                    default:
                        // Other modes read the action's float value directly.
                        value = action.ReadValue<float>();
                        break;
                }
            }

            bool bForceProcessOptions = false;
            // Editor overrides are applied even when no definition or action was found, starting
            // from 0.
            value = DoEditorInputOverrides(value, type, ref bForceProcessOptions);

            return value;
        }

        private InputAction FindInputAction(eControlType type)
        {
            // A type outside the array gives null, which GetCurrentReading treats as a reading of
            // 0.
            if ((int)type < _inputActions.Length)
                return _inputActions[(int)type];
            return null;
        }
    }
}
