/*
 * Fills in and dismisses a debug dialog box. Initialise writes the title, body and button text,
 * skipping any argument that is null and any Text field that is unassigned. Closing goes through
 * DoOnUserClickedOK, reached from the OK button or from Update when the skip button, the skip key
 * or the auto-skip condition fires. By default it asks DebugManager to remove the dialog.
 */
using UnityEngine;
using UnityEngine.UI;


namespace brivatia
{
    public class DebugMessageDialog : MonoBehaviour
    {
        //
        // Params
        //
        public GameObject parent;
        public Text titleTextUI;
        public Text bodyTextUI;
        public Text okButtonTextUI;

        public string skipOnButton = "Fire1";
        public KeyCode skipOnKeyCode = KeyCode.Escape;


        //
        // State
        //
        float age;


        public void Initialise(string title, string body, string okButtonText)
        {
            if (title != null)
            {
                if (titleTextUI)
                {
                    titleTextUI.text = title;
                }
            }
            if (body != null)
            {
                if (bodyTextUI)
                {
                    bodyTextUI.text = body;
                }
            }
            if (okButtonText != null)
            {
                if (okButtonTextUI)
                {
                    okButtonTextUI.text = okButtonText;
                }
            }
        }

        void RemoveDialog()
        {
            DebugManager.KillDialog(this);
        }

        public void OnUserClickedOK()
        {
            DoOnUserClickedOK();
        }
        protected virtual void DoOnUserClickedOK()
        {
            RemoveDialog();
        }


        void Update()
        {
            bool skipRequested = false;
            // When HinterlandClient reports it is running, the dialog dismisses itself once it has
            // been open for more than one second.
            if (HinterlandClient.IsHinterlandRunning && age>1f)
            {
                skipRequested = true;
            }
            // An empty skipOnButton or KeyCode.None turns that input route off.
            if (!string.IsNullOrEmpty(skipOnButton))
            {
                if (Input.GetButtonDown(skipOnButton))
                {
                    skipRequested = true;
                }
            }
            if (skipOnKeyCode != KeyCode.None)
            {
                if (Input.GetKeyDown(skipOnKeyCode))
                {
                    skipRequested = true;
                }
            }
            if (skipRequested)
            {
                DoOnUserClickedOK();
            }

            // age grows after the checks, so the first frame always sees age 0.
            age += Time.unscaledDeltaTime;
        }
    }
}
