using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace brivatia {
    /// <summary>
    /// Shows an animated loading icon while loading is flagged, kept on for a minimum time so it
    /// doesn't flicker.
    /// </summary>
    public class LoadingIconUI : MonoBehaviour {
        // it looks messy if things pop up and down
        // so we set a minimum display time
        public float minimumDisplayPeriod = 0.5f;

        [Header("Total time to display all images")]
        public float imageDisplayPeriod = 1.0f;


        [Header("Do we need an icon when we are playing game and data is loaded?")]
        public bool showLoadingIconDuringGamePlayToo = false;

        [Header("Images to display - add duplicates etc for a ping pong effect etc")]
        public List<Sprite> images;

        [Space]
        public Image uiImage;

        float displayTimer;
        float animTimer;
        bool currentlyOn;

        // interface
        public bool loadingOccurring { get; set; }

        [Header("Visuals")]
        // context hiding
        public Transform visualParent;

        void Update() {
            if (!visualParent) {
                return;
            }

            float elapsed = Time.unscaledDeltaTime;

            // risk of massive times between frames at start of game
            elapsed = Mathf.Min(elapsed, 0.2f);

            bool isOn = loadingOccurring;

            // Once the screen is no longer fully faded out, loading during play shows no icon
            // unless that is allowed.
            if (isOn && !showLoadingIconDuringGamePlayToo && !AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedOut()) {
                // it might be creating things but the game has started - and we don't want this icon then..
                isOn = false;
            }

            // new rule - set a minimum set up time - otherwise messy with on and off quickly
            if (currentlyOn && !isOn) {
                // Keeps the icon on until it has been shown for minimumDisplayPeriod, 0.5 seconds
                // by default.
                if (displayTimer < minimumDisplayPeriod) {
                    isOn = true;
                }
            }

            // check for change in state
            if (isOn != currentlyOn) {
                currentlyOn = isOn;
                animTimer = 0;
            }

            if (isOn) {
                displayTimer += elapsed;

                if (images.Count > 0) {
                    if (uiImage) {
                        // With 4 images over 1 second, a timer of 0.6 picks image 2; the range
                        // check covers a zero or negative period.
                        int change = (int) ((animTimer * images.Count) / imageDisplayPeriod);

                        if (change < 0 || change >= images.Count) {
                            change = 0;
                        }

                        Sprite sprite = images[change];

                        uiImage.sprite = sprite;
                    }
                }
            } else {
                displayTimer = 0;
            }

            // Every frame sets the visuals to the state chosen above, so they never lag behind it.
            Utils.EnsureActive(visualParent.gameObject, isOn);

            // animate
            if (currentlyOn) {
                animTimer += elapsed;

                // Subtracting rather than zeroing keeps the leftover time, so frame timing stays
                // even.
                if (animTimer >= imageDisplayPeriod) {
                    animTimer -= imageDisplayPeriod;
                }
            }
        }
    }
}
