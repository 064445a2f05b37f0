/*
 * On enable, writes the main platform user's name into a legacy Text, a TextMeshProUGUI, or both,
 * whichever sit on the same GameObject. With no user manager or main user, the existing text is
 * left untouched.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class UserNameText : MonoBehaviour
{
    private Text _targetText;
    private TextMeshProUGUI _targetTextMeshPro;

    private void Awake()
    {
        // Either lookup may return null, and OnEnable fills only the components that were found.
        _targetText = GetComponent<Text>();
        _targetTextMeshPro = GetComponent<TextMeshProUGUI>();
    }

    private void OnEnable()
    {
        if (_targetText != null || _targetTextMeshPro != null)
        {
            PlatformUserManager platformUserManager = AppManagerSomerville.singleton.platformManager.GetUserManager();
            if (platformUserManager != null)
            {
                if (platformUserManager.GetMainUser() != null)
                {
                    if (_targetText != null)
                    {
                        _targetText.text = platformUserManager.GetMainUser().GetUsername();
                    }
                    if (_targetTextMeshPro != null)
                    {
                        _targetTextMeshPro.text = platformUserManager.GetMainUser().GetUsername();
                    }
                }
            }
        }
    }
}
