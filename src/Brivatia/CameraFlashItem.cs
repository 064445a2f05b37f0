/*
 * Shows a flash object briefly: DoFlash activates it and restarts a timer, and Update hides it
 * once more than 0.2 seconds of frame time have passed.
 */
using UnityEngine;

namespace brivatia
{
    public class CameraFlashItem : MonoBehaviour
    {
        [SerializeField]
        private GameObject flashObject;

        private const float flashDuration = 0.2f;
        private bool flashing;
        private float flashTimer;

        private void Update()
        {
            if (flashing)
            {
                flashTimer += Time.deltaTime;
                if (flashTimer > flashDuration)
                {
                    flashing = false;
                    flashObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Calling this again mid-flash restarts the full 0.2 s window.
        /// </summary>
        public void DoFlash()
        {
            flashObject.SetActive(true);
            flashing = true;
            flashTimer = 0;
        }
    }
}
