/*
 * Drives a charge wave along an ordered chain of conducting objects while the player stands in the
 * zone and holds the secondary charge input, then shatters panes when that input is released. Each
 * frame, Update reads the held input and scales it into a per-frame step. That step grows the
 * amplitude and advances the active object once its accumulated time reaches the object's
 * resistance. UpdateVisualization swaps materials and raises the highlight alpha from the
 * amplitude. On release, OnReleasedTrigger picks panes by the shatter condition, and ShatterPane
 * hides them, plays their particles and trims the chain.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{
    public class GlassWaveVisualizer : MonoBehaviour
    {
        [SerializeField]
        private List<RedChargeTarget_Dane> conductingObjects = new List<RedChargeTarget_Dane>();
        [SerializeField]
        private ZoneBase zone;
        [SerializeField]
        private Material currentConductingObjectMat;
        [SerializeField]
        private float targetAmplitude = 1.2f;
        [SerializeField]
        private eShatterConditions shatterCondition;

        /// <summary>
        /// Start assigns this the same list instance as conductingObjects, so every Remove and
        /// Clear done here also changes the serialized list.
        /// </summary>
        private List<RedChargeTarget_Dane> contiguousConductingObjects = new List<RedChargeTarget_Dane>();
        private RedChargeTarget_Dane currentConductingObject;
        private Material originalMat;
        /// <summary>
        /// Scales the raw held input into wavelength, so an input of 0.5 gives a wavelength of 2.5.
        /// </summary>
        private float wavelengthModifier = 5f;
        /// <summary>
        /// Grows by frequency on each held frame. It is reset to zero when the wave wraps back to
        /// the first object, when input is zero, or when the player is outside the zone.
        /// </summary>
        private float amplitude;
        private float wavelength;
        private float frequency;
        private float elapsedResistanceTime;
        /// <summary>
        /// Holds the amplitude reached on the last held frame and is not zeroed on release, so
        /// OnReleasedTrigger compares the value from before release against targetAmplitude.
        /// </summary>
        private float previousAmplitude;
        private int conductingObjectIndex;
        private bool triggerReleased;
        private bool shatterAllPanesStaggered;

        private enum eShatterConditions
        {
            NeverShatterAnything, AlwaysShatterEndPane, ShatterEndPaneIfAmplitudeHighEnough, ShatterEverythingIfAmplitudeHighEnough
        }

        void Start()
        {
            contiguousConductingObjects = conductingObjects;
            // Requires a non-empty list whose first object has a Renderer. Its material becomes
            // the uncharged look for every object in the chain.
            originalMat = conductingObjects[0].GetComponent<Renderer>().material;
            var color = originalMat.color;
            // The highlight starts with the base color, so only the alpha set in
            // UpdateVisualization sets it apart.
            currentConductingObjectMat.color = color;
        }

        void Update()
        {
            if(AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                if (zone.IsInside(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position))
                {
                    // Draws with the wave state left by the previous frame, because the wave
                    // advances further down.
                    UpdateVisualization();
                    AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out wavelength, InputControllerSomerville.eTrigger.OnHeld);
                    wavelength *= wavelengthModifier;
                    // Per-frame step: input 0.5 gives wavelength 2.5, and at 60 fps (deltaTime
                    // about 0.0167) roughly 0.042 is added to both the amplitude and the
                    // resistance timer.
                    frequency = wavelength * Time.deltaTime;
                    if (wavelength > 0 && contiguousConductingObjects.Count > 0)
                    {
                        amplitude += frequency;
                        previousAmplitude = amplitude;
                        currentConductingObject = contiguousConductingObjects[conductingObjectIndex];
                        float impedance = currentConductingObject.ConductiveResistance;
                        // With a ConductiveResistance of 0.5 and the step above, the wave stays on
                        // one object for about 12 frames before moving on.
                        if (elapsedResistanceTime < impedance)
                        {
                            elapsedResistanceTime += frequency;
                        }
                        else
                        {
                            elapsedResistanceTime = 0;
                            // Passing the last object wraps back to the first and drops the
                            // amplitude, so amplitude only builds within a single pass along the
                            // chain.
                            if (conductingObjectIndex >= contiguousConductingObjects.Count - 1)
                            {
                                conductingObjectIndex = 0;
                                amplitude = 0;
                            }
                            else
                            {
                                ++conductingObjectIndex;
                            }
                        }
                    }
                    else
                    {
                        conductingObjectIndex = 0;
                        elapsedResistanceTime = 0;
                        amplitude = 0f;
                    }
                    float releasedInput;
                    // This local hides the field of the same name, so the field is set only
                    // through this.triggerReleased below.
                    var triggerReleased = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out releasedInput, InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly);
                    // The count check keeps OnReleasedTrigger from indexing an empty chain once
                    // everything has shattered.
                    if (triggerReleased && contiguousConductingObjects.Count > 0)
                    {
                        this.triggerReleased = true;
                        OnReleasedTrigger();
                    }
                }
                else
                {
                    conductingObjectIndex = 0;
                    elapsedResistanceTime = 0;
                    amplitude = 0f;
                }
            }
        }

        private void UpdateVisualization()
        {
            foreach (RedChargeTarget_Dane cO in contiguousConductingObjects)
            {
                // Every object other than the one being charged is set back to the shared base
                // material each frame.
                var mat = originalMat;
                if (cO == currentConductingObject && wavelength > 0)
                {
                    mat = currentConductingObjectMat;
                }
                var rend = cO.GetComponent<Renderer>();
                if (rend)
                {
                    rend.material = mat;
                }
            }
            // Alpha is the base alpha plus a tenth of the amplitude; for example, amplitude 1.2 on
            // a base alpha of 0.5 gives 0.62.
            var toAdd = amplitude / 10f;
            var a = originalMat.color.a + toAdd;
            var newColor = currentConductingObjectMat.color;
            newColor.a = a;
            currentConductingObjectMat.color = newColor;
        }

        private void OnReleasedTrigger()
        {
            // The end pane is the last entry of the remaining chain, which shrinks as panes are
            // removed.
            var endPane = contiguousConductingObjects[contiguousConductingObjects.Count - 1];
            switch (shatterCondition)
            {
                case eShatterConditions.NeverShatterAnything:
                    break;
                case eShatterConditions.AlwaysShatterEndPane:
                    ShatterPane(endPane, true);
                    break;
                case eShatterConditions.ShatterEndPaneIfAmplitudeHighEnough:
                    if (previousAmplitude >= targetAmplitude)
                    {
                        ShatterPane(endPane, true);
                    }
                    break;
                case eShatterConditions.ShatterEverythingIfAmplitudeHighEnough:

                    if (previousAmplitude >= targetAmplitude)
                    {
                        foreach (RedChargeTarget_Dane cO in contiguousConductingObjects)
                        {
                            ShatterPane(cO, false);
                        }
                        // After everything shatters the chain is empty, and the count checks in
                        // Update stop further waves and releases.
                        contiguousConductingObjects.Clear();
                    }
                    break;
            }
        }

        private void ShatterPane(RedChargeTarget_Dane pane, bool removeFromList)
        {
            var ps = pane.GetComponentInChildren<ParticleSystem>();
            if (pane && ps)
            {
                // Unparenting keeps the particles alive after the pane's GameObject is
                // deactivated.
                ps.transform.SetParent(null);
                ps.Play();
                pane.gameObject.SetActive(false);
                if (removeFromList)
                {
                    // Finds the pane's index in the serialized list and falls back to the last
                    // index if the pane isn't found.
                    var index = conductingObjects.Count - 1;
                    for (int i = 0; i < conductingObjects.Count; ++i)
                    {
                        if (conductingObjects[i] == pane)
                        {
                            index = i;
                        }
                    }
                    if (contiguousConductingObjects.Count > 0)
                    {
                        // Removes that index and every entry after it. With five panes and the
                        // pane at index 2, entries 4, 3 and 2 are removed.
                        for (int i = contiguousConductingObjects.Count - 1; i >= index; --i)
                        {
                            contiguousConductingObjects.Remove(contiguousConductingObjects[i]);
                        }
                    }
                }
                triggerReleased = false;
            }
        }
    }
}
