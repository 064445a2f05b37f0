/*
 * On enable, shows the main platform user's profile picture on a RawImage, and hides the image
 * when there is no user manager or main user. If the picture is not available yet, a coroutine
 * keeps the image hidden and polls each frame until the picture arrives or the user disappears.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class UserIconImage : MonoBehaviour
{
    private RawImage _targetImage;

    private void Awake()
    {
        _targetImage = GetComponent<RawImage>();
    }

    private void OnEnable()
    {
        if (_targetImage != null)
        {
            PlatformUserManager platformUserManager = AppManagerSomerville.singleton.platformManager.GetUserManager();
            if (platformUserManager != null)
            {
                if (platformUserManager.GetMainUser() != null)
                {
                    _targetImage.texture = platformUserManager.GetMainUser().GetProfilePicture();
                    _targetImage.enabled = true;

                    //Steam is a bit slow when it comes to serving up this image, so we detect that and show it when ready
                    if (_targetImage.texture == null)
                    {
                        StartCoroutine(SetImageDelayed(platformUserManager));
                    }
                }
                else
                {
                    _targetImage.enabled = false;
                }
            }
            else
            {
                _targetImage.enabled = false;
            }
        }
    }

    System.Collections.IEnumerator SetImageDelayed(PlatformUserManager userManager)
    {
        _targetImage.enabled = false;
        // Polls once per frame. The loop ends when a picture appears or the main user goes away,
        // and in the second case the image stays hidden.
        while (userManager.GetMainUser() != null && userManager.GetMainUser().GetProfilePicture() == null)
        {
            yield return null;
        }
        if (userManager.GetMainUser() == null)
        {
            yield break;
        }
        _targetImage.enabled = true;
        _targetImage.texture = userManager.GetMainUser().GetProfilePicture();
    }
}
