/*
 * Runs the red charge. While the player holds the secondary charge control, RedChargeTarget_Dane
 * objects chained from the player through overlapping zones are gathered into the static Conduit,
 * and the static Amplitude grows as a wave along it. Each growing frame picks a material by
 * amplitude and makes every member conduct. The member at the wave's position also conducts its
 * peak and sets the wave's speed. Releasing the control pushes the last member of the chain and
 * empties the Conduit, which is replaced with a new list in Start.
 */
using System.Collections.Generic;
using UnityEngine;
namespace brivatia
{
    public class RedChargeWaveVisualizer : MonoBehaviour
    {
        [SerializeField] private float frequency = 15f;
        [SerializeField] private Material faintRed;
        [SerializeField] private Material mediumRed;
        [SerializeField] private Material red;
        [SerializeField] private Material superRed;
        private Transform john;
        private Material chargedMat;
        private float baseFrequency;
        private float wavelength;
        private float baseReleaseForce;
        public static List<RedChargeTarget_Dane> Conduit { get; private set; }
        private float currentConduitLength;
        public static float Amplitude { get; private set; }
        const float mediumRedThreshold = 7;
        const float redThreshold = 20;
        const float superRedThreshold = 35;
        private bool cheatingReleaseVelocity;
        void Start()
        {
            Conduit = new List<RedChargeTarget_Dane>();
            chargedMat = faintRed;
            baseFrequency = frequency;
        }
        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                john = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
                // The held amount of the control is written into wavelength, and any value above 0
                // counts as charging.
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out wavelength, InputControllerSomerville.eTrigger.OnHeld);
                UpdateConduit();
                if (wavelength > 0)
                {
                    // Amplitude climbs at wavelength times frequency per second and is set to 0
                    // once it reaches the conduit length. With frequency 15, wavelength 1 and 0.02
                    // s frames it gains 0.3 a frame, so a length of 6 wraps after 20 frames.
                    // currentConduitLength keeps its last value while the Conduit is empty.
                    if (Amplitude < currentConduitLength)
                    {
                        Amplitude += Time.deltaTime * wavelength * frequency;
                        DebugManager.DrawCircle(Vector3.forward, john.position, RedChargeWaveVisualizer.Amplitude, 12, Color.white);
                        SetChargedMat();
                        UpdateWave();
                        UpdateWaveVisualization();
                    }
                    else
                    {
                        Amplitude = 0;
                    }
                    if (Conduit.Count > 0 && !cheatingReleaseVelocity)
                    {
                        // Amplitude is zeroed on any frame without charge and when the wave wraps,
                        // so the blast on release reads this copy instead.
                        baseReleaseForce = Amplitude;
                    }
                }
                else
                {
                    Amplitude = 0;
                }

                if (AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out _, InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly))
                {
                    BlastEndTargetsAway();
                }
            }
        }

        private void UpdateConduit()
        {
            // Inactive targets are not returned by FindObjectsOfType, so drop them here.
            Conduit.RemoveAll(c => !c || !c.gameObject.activeInHierarchy);
            // Membership only changes while charging; otherwise the list keeps its members, minus
            // destroyed or inactive ones.
            if (wavelength > 0)
            {
                var targetsInConduit = FindObjectsOfType<RedChargeTarget_Dane>();
                foreach (RedChargeTarget_Dane target in targetsInConduit)
                {
                    var overlapsJohn = target.Zone.IsInside(john.position);
                    var overlapsTargetConduit = false;
                    // The list grows during this loop, so a target can join through a member added
                    // earlier in the same pass. A target linked only through a later one joins on
                    // a following frame. List order is join order, which decides which member is
                    // released.
                    foreach (RedChargeTarget_Dane conductive in Conduit)
                    {
                        if (target.isActiveAndEnabled && target.Zone.isActiveAndEnabled && conductive.isActiveAndEnabled && conductive.Zone.isActiveAndEnabled)
                        {
                            overlapsTargetConduit = conductive.Zone.Overlaps(target.Zone);

                            if (overlapsTargetConduit)
                            {
                                break;
                            }
                        }
                    }

                    // A target stays in the Conduit only while its zone contains the player or
                    // overlaps an active member's zone.
                    if (!Conduit.Contains(target))
                    {
                        if (overlapsJohn || overlapsTargetConduit)
                        {
                            Conduit.Add(target);
                        }
                    }

                    if (Conduit.Contains(target))
                    {
                        if (!overlapsJohn && !overlapsTargetConduit)
                        {
                            Conduit.Remove(target);
                        }
                    }
                }
            }

            if (Conduit.Count > 0)
            {
                var length = 0f;
                foreach (RedChargeTarget_Dane target in Conduit)
                {
                    var collider = target.GetComponentInChildren<Collider>();
                    if (collider)
                    {
                        // Each member adds the diagonal of its first child collider's bounds; a 1
                        // by 1 by 1 cube adds about 1.73.
                        length += collider.bounds.size.magnitude;
                    }
                }

                currentConduitLength = length;
            }
        }

        void SetChargedMat()
        {
            // Example: Amplitude 10 is above 7 but not 20, so mediumRed is used.
            if (Amplitude > superRedThreshold)
            {
                chargedMat = superRed;
            }
            else if (Amplitude > redThreshold)
            {
                chargedMat = red;
            }
            else if (Amplitude > mediumRedThreshold)
            {
                chargedMat = mediumRed;
            }
            else
            {
                chargedMat = faintRed;
            }
        }

        private void UpdateWave()
        {
            if (Conduit.Count > 0)
            {
                // Every member conducts and is flagged Conducting on each frame the wave grows.
                for (int i = 0; i < Conduit.Count; i++)
                {
                    RedChargeTarget_Dane conductive = Conduit[i];
                    conductive.ConductRedPower();
                    conductive.Conducting = true;
                }
            }
        }

        private void UpdateWaveVisualization()
        {
            // Equals round(Count * Amplitude / length), the share of the length the wave has
            // covered scaled to a member index: 4 members, length 8 and Amplitude 3 give 1.5,
            // which rounds to 2. Near the full length the index can reach Count, where no member
            // is at the peak.
            var currentObject =
                Mathf.RoundToInt(1 / (currentConduitLength / (Conduit.Count * Amplitude)));
            for (int i = 0; i < Conduit.Count; i++)
            {
                var meshRenderer = Conduit[i].GetComponentInChildren<Renderer>();
                if (Conduit[i].ChangeColorToShowWave)
                {
                    if (i == currentObject)
                    {
                        meshRenderer.material = chargedMat;
                    }
                    else
                    {
                        meshRenderer.material = Conduit[i].UnchargedMat;
                    }
                }

                if (i == currentObject)
                {
                    Conduit[i].ConductAtWavePeak();
                    // The peak member's resistance sets the growth speed from the next frame on:
                    // base 15 and resistance 3 give 5. The value persists until another peak
                    // changes it.
                    frequency = baseFrequency / Conduit[i].ConductiveResistance;
                }
            }
        }

        void BlastEndTargetsAway()
        {
            if (Conduit.Count > 0)
            {
                var releasedTarget = Conduit[Conduit.Count - 1];
                var horizontalValue = 0f;
                var verticalValue = 0f;

                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out horizontalValue, InputControllerSomerville.eTrigger.OnHeld);
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out verticalValue, InputControllerSomerville.eTrigger.OnHeld);
                // Without a set ReleaseDirection, the player's forward is bent by the secondary
                // stick along world X and Y.
                var targetDirection = releasedTarget.ReleaseDirection == Vector3.zero
                    ? (john.forward  + new Vector3(horizontalValue, verticalValue, 0))
                    : releasedTarget.ReleaseDirection;

                var releaseForce = baseReleaseForce * releasedTarget.ReleaseForce;

                // Any member flagged CheatReleaseForce replaces the computed force with its own
                // ReleaseForce; with several, the last in the list wins.
                foreach (RedChargeTarget_Dane conductive in Conduit)
                {
                    if (conductive.CheatReleaseForce)
                    {
                        releaseForce = conductive.ReleaseForce;
                    }
                }
                
                var levitateComponent = releasedTarget.GetComponent<ChargeTargetLevitate>();
                if (levitateComponent)
                {
                    if (levitateComponent.charged)
                    {
                        var levitateMagnifier = 5;
                        // Example: amplitude 12 and ReleaseForce 2 give 24, and a charged levitate
                        // target raises it to 120.
                        releaseForce *= levitateMagnifier;
                    }
                }

                var rb = releasedTarget.GetComponent<Rigidbody>();
                if (rb)
                rb.AddForce(targetDirection * releaseForce);

                foreach (RedChargeTarget_Dane conductive in Conduit)
                {
                    if (conductive.ChangeColorToShowWave)
                    {
                        var meshRenderer = conductive.GetComponentInChildren<Renderer>();
                        meshRenderer.material = conductive.UnchargedMat;
                    }
                }
            }

            // Cleared even when empty, so the next charge builds a fresh chain.
            Conduit.Clear();
            cheatingReleaseVelocity = false;
        }
    }
}
