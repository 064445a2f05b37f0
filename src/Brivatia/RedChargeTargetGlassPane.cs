/*
 * A glass pane that shakes around its start position while the player is in its zone and holds the
 * secondary charge input. It shatters on the frame that input drops back to zero, provided the
 * player is still in the zone.
 */
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetGlassPane : MonoBehaviour
    {
        [SerializeField]
        private ZoneBase zone;
        [SerializeField]
        private float shakeIntensity = 0.1f;
        [SerializeField]
        ParticleSystem brokenGlass;

        private Vector3 originalPos;
        private float input;

        void Start()
        {
            originalPos = transform.position;
        }

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // Input from the previous frame; a change from nonzero to zero marks the release.
                var previousInput = input;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out input, InputControllerSomerville.eTrigger.OnHeld);
                var pos = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position;
                if(input == 0)
                {
                    // Snaps back to rest whenever input is zero, whether or not the player is in
                    // the zone.
                    transform.position = originalPos;
                    if(input != previousInput && zone.IsInside(pos))
                    {
                        Shatter();
                    }
                }
                else if (zone.IsInside(pos))
                {
                    // The offset is a random point inside a sphere of radius shakeIntensity, so
                    // 0.1 moves the pane at most 0.1 units.
                    transform.position = originalPos + Random.insideUnitSphere * shakeIntensity;
                }
            }
        }

        private void Shatter()
        {
            // Moving the particles under the pane's parent keeps them active once the pane itself
            // is deactivated.
            brokenGlass.transform.SetParent(transform.parent);
            brokenGlass.gameObject.SetActive(true);
            brokenGlass.Play();
            gameObject.SetActive(false);
        }
    }
}
