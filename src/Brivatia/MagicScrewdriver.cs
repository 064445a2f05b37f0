/*
 * Hides tagged pickups lying in a zone while a linked charge target is conducting and the wave
 * amplitude exceeds the threshold, and shows smoke in the meantime.
 */
using UnityEngine;

namespace brivatia
{
    public class MagicScrewdriver : MonoBehaviour
    {
        [SerializeField]
        private float threshold = 0.5f;

        [SerializeField]
        private RedChargeTarget_Dane redChargeTarget;
        [SerializeField]
        private ZoneBase zone;
        [SerializeField]
        private GameObject smoke;


        void Update()
        {
            // Searches the scene by the "Pickup" tag on every frame.
            GameObject[] allPickups = GameObject.FindGameObjectsWithTag("Pickup");
            if (redChargeTarget.Conducting)
            {
                foreach (GameObject p in allPickups)
                {
                    // Returning at the first pickup found in the zone hides at most one pickup per
                    // frame and leaves the smoke on.
                    if (p.activeInHierarchy && zone.IsInside(p.transform.position))
                    {
                        // Smoke still shows for a pickup in the zone even when the amplitude is
                        // too low to remove it.
                        if (RedChargeWaveVisualizer.Amplitude > threshold)
                        {
                            p.SetActive(false);
                        }
                        smoke.SetActive(true);
                        return;
                    }
                    else
                    {
                        smoke.SetActive(false);
                    }
                }
            }
            else
            {
                smoke.SetActive(false);
            }
        }
    }
}
