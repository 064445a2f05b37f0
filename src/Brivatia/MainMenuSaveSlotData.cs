/*
 * Sets a save-slot button's interactable flag from whether the save manager had a loaded save when
 * the slot was enabled. While a save is present, it also writes that save's reload point name into
 * the slot's child Text every frame.
 */
using UnityEngine;
using UnityEngine.UI;

namespace brivatia
{

    public class MainMenuSaveSlotData : MonoBehaviour
    {
        [SerializeField]
        public int m_SaveSlotIndex;

        public GameSaveDataAndSettings SaveData { get; private set; }
        [SerializeField]
        public Button m_SaveSlotButton;

        private bool m_SaveExists = false;

        UnityEngine.UI.Text m_MenuText;

        private void OnEnable()
        {
            // Falls back to the first Button found on this object or its children.
            if (m_SaveSlotButton == null)
            {
                m_SaveSlotButton = GetComponentInChildren<Button>();
            }

            // Evaluated only on enable; a save that loads later is not picked up until the slot is
            // enabled again.
            if (AppManagerSomerville.singleton.platformManager.GetSaveManager().HasSaveLoaded())
            {
                m_SaveExists = true;
                SaveData = AppManagerSomerville.singleton.platformManager.GetSaveManager().GetSaveData();
            }

            m_MenuText = GetComponentInChildren<UnityEngine.UI.Text>();
        }

        private void Update()
        {
            // Reapplied every frame, so other code that changes the button's interactable state is
            // overridden.
            m_SaveSlotButton.interactable = m_SaveExists;

            if (m_SaveExists)
            {
                m_MenuText.text = SaveData.reloadPointName;
            }
        }
    }

}
