// Stands in for the Unity Input System package (UnityEngine.InputSystem.PlayerInput, PlayerInputManager,
// UnityEngine.InputSystem.UI.InputSystemUIInputModule): settings kept and read back. No device is attached, so
// no player can join: JoinPlayer gives null.
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }

        public bool neverAutoSwitchControlSchemes { get; set; }

        public InputSystemUIInputModule uiInputModule { get; set; }

        public string currentControlScheme { get; private set; }

        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            currentControlScheme = controlScheme;
            return true;
        }
    }

    public class PlayerInputManager : MonoBehaviour
    {
        public static PlayerInputManager instance { get; private set; }

        public GameObject playerPrefab { get; set; }

        public PlayerInput JoinPlayer(int playerIndex = -1, int splitScreenIndex = -1, string controlScheme = null, InputDevice pairWithDevice = null)
        {
            return null;
        }

        private void OnEnable()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        private void OnDisable()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
    }
}
