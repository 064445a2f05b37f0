/*
 * Shakes the wall while the player holds the secondary charge input inside the zone, and cracks it
 * when the input is released. On the release frame it cracks once if the player may crack it and
 * is inside the zone, plus once per RedChargeTarget_Dane inside the zone; the third crack swaps
 * the wall for its rubble.
 */
using UnityEngine;

namespace brivatia
{
    public class ToughWall : MonoBehaviour
    {
        [SerializeField] private ZoneBase zone;
        [SerializeField] private float shakeIntensity = 0.1f;
        [SerializeField] private GameObject crack1;
        [SerializeField] private GameObject crack2;
        [SerializeField] private GameObject rubble;
        [SerializeField] private bool playerCanCrackWall;

        private RedChargeTarget_Dane[] redTargets;
        private Vector3 originalPos;
        private float input;
        private int timesHit;

        private void Start()
        {
            originalPos = transform.position;
        }

        private void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // Captured before GetInput overwrites the field, so a change from held to 0 marks
                // the release frame.
                float prevInput = input;
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
                    InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out this.input,
                    InputControllerSomerville.eTrigger.OnHeld);
                Vector3 pPos = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position;

                if (input == 0)
                {
                    // The wall returns to its start position whenever the input is not held.
                    transform.position = originalPos;
                    if (input != prevInput)
                    {
                        if (playerCanCrackWall && zone.IsInside(pPos))
                        {
                            CrackWall();
                        }
                        
                        redTargets = FindObjectsOfType<RedChargeTarget_Dane>();

                        // Each target counts separately: the player plus two targets in the zone
                        // give three cracks in one release, enough to break the wall.
                        foreach (var r in redTargets)
                        {
                            if (zone.IsInside(r.transform.position))
                            {
                                CrackWall();
                            }
                        }
                    }
                }
                else
                {
                    if (zone.IsInside(pPos))
                    {
                        transform.position = originalPos + Random.insideUnitSphere * shakeIntensity;
                    }
                }
            }
        }

        private void CrackWall()
        {
            switch (timesHit)
            {
                case 0:
                    crack1.SetActive(true);
                    break;
                case 1:
                    crack2.SetActive(true);
                    break;
                case 2:
                    // Moved to the wall's parent so it stays visible after this object is
                    // deactivated, which would hide any of its children.
                    rubble.transform.SetParent(transform.parent);
                    rubble.SetActive(true);
                    gameObject.SetActive(false);
                    break;
            }
            // Capped at 2, so later calls repeat the rubble case.
            if (timesHit < 2)
            {
                timesHit++;
            }
        }
    }
}
