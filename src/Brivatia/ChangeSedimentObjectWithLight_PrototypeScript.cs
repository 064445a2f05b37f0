/*
 * Swaps between two versions of one object, driven by colored light read from a probe collider
 * each frame. In Normal the kid object is shown, and the john object and the probe trail it at
 * offsets captured in Start. Blue light moves to Sculpted, which shows the john object, tints it
 * bluer and disables every collider. In Sculpted, losing blue light starts a one-second countdown,
 * shown by a filling bar, that ends in a revert to Normal, while red light moves to Painted, which
 * restores colors and colliders. Blue light in Painted returns to Sculpted.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class ChangeSedimentObjectWithLight_PrototypeScript : MonoBehaviour
    {
        /// <summary>
        /// Whichever of the two objects is active in the hierarchy, recomputed at the end of every
        /// Update; the kid object wins when both are active.
        /// </summary>
        public GameObject ActiveObject { get; private set; }

        public States CurrentState { get; private set; }

        [SerializeField] private GameObject kidIllusionObject;
        [SerializeField] private GameObject johnIllusionObject;

        [SerializeField] private Collider lightCheckingCollider;

        /// <summary>
        /// Placement of the countdown bar relative to the kid object's position; the default puts
        /// it one unit above.
        /// </summary>
        [SerializeField] private Vector3 offset = new Vector3(0, 1, 0);
        
        [SerializeField] private Material liquidSedimentMat;

        [SerializeField] private Transform barParent;
        [SerializeField] private Transform bar;
        [SerializeField] private Transform filledBar;

        /// <summary>
        /// Renderers, their material instances and their starting colors are stored in matching
        /// order, so index i in each list refers to the same renderer; Paint and Revert rely on
        /// that to restore colors.
        /// </summary>
        private Renderer[] johnObjectRenderers;
        private List<Material> johnObjectMaterials = new List<Material>();
        private List<Color> originalColors = new List<Color>();

        /// <summary>
        /// Colliders of both objects, each listed once, switched off together by Sculpt and on by
        /// Paint and Revert.
        /// </summary>
        private List<Collider> allColliders = new List<Collider>();
        private Collider[] kidObjectColliders;
        private Collider[] johnObjectColliders;

        /// <summary>
        /// Kid position minus john position at Start; the john object is kept at kid minus this
        /// offset, and in Painted the kid object is kept at john plus it.
        /// </summary>
        private Vector3 johnIllusionObjectOffset;
        
        private Vector3 lightColliderOffset;

        /// <summary>
        /// A color channel counts as hitting the probe only when it is strictly above 0.1.
        /// </summary>
        private float minLightValue = .1f;

        /// <summary>
        /// Seconds without blue light allowed in Sculpted before Revert; elapsedBlueTime counts
        /// toward it and is reset to exactly 0 so the bar can be shown again.
        /// </summary>
        private float blueTimer = 1;
        private float elapsedBlueTime;

        private bool blueLightHittingCollider;

        private bool redLightHittingCollider;
        
        private void Start()
        {
            johnObjectRenderers = johnIllusionObject.GetComponentsInChildren<Renderer>();
            kidObjectColliders = kidIllusionObject.GetComponentsInChildren<Collider>();
            johnObjectColliders = johnIllusionObject.GetComponentsInChildren<Collider>();

            foreach (var col in kidObjectColliders)
            {
                if(!allColliders.Contains(col)) allColliders.Add(col);
            }

            foreach (var col in johnObjectColliders)
            {
                if(!allColliders.Contains(col)) allColliders.Add(col);
            }
            
            foreach (var rend in johnObjectRenderers)
            {
                // Reading Renderer.material gives each renderer its own material instance, so
                // later color changes affect only this object.
                johnObjectMaterials.Add(rend.material);
                originalColors.Add(rend.material.color);
            }

            johnIllusionObjectOffset = kidIllusionObject.transform.position - johnIllusionObject.transform.position;
            lightColliderOffset = kidIllusionObject.transform.position - lightCheckingCollider.transform.position;

            // Starts the bar hidden and empty: its x scale is 0 while y and z match the background
            // bar.
            if (barParent.gameObject.activeInHierarchy)
            {
                barParent.gameObject.SetActive(false);
                filledBar.localScale = new Vector3(0, bar.localScale.y, bar.localScale.z);
            }
        }

        private void Update()
        {
            // Without a probe collider, the two flags keep their previous values.
            if (lightCheckingCollider)
            {
                blueLightHittingCollider = ChargeLightManager.GetLightValue(lightCheckingCollider).blue > minLightValue;
                redLightHittingCollider = ChargeLightManager.GetLightValue(lightCheckingCollider).red > minLightValue;
            }
            
            switch (CurrentState)
            {
                case States.Normal:
                    UpdateNormalState();
                    break;
                case States.Sculpted:
                    UpdateSculptedState();
                    break;
                case States.Painted:
                    UpdatePaintedState();
                    break;
            }

            ActiveObject = kidIllusionObject.activeInHierarchy ? kidIllusionObject : johnIllusionObject;
        }

        private void UpdateNormalState()
        {
            // In Normal the kid object leads: the john object and the probe are held at the Start
            // offsets, so the john object keeps the same relative placement when it is swapped in.
            johnIllusionObject.transform.position = kidIllusionObject.transform.position - johnIllusionObjectOffset;
            lightCheckingCollider.transform.position = kidIllusionObject.transform.position - lightColliderOffset;
            
            if (blueLightHittingCollider)
            {
                Sculpt();
            }
        }

        private void UpdateSculptedState()
        { 
            // Blue light still present cancels any countdown and hides the bar.
            if (blueLightHittingCollider)
            {
                barParent.gameObject.SetActive(false);
                filledBar.localScale = new Vector3(0, bar.localScale.y, bar.localScale.z);
                elapsedBlueTime = 0;
            }
            else
            {
                if (elapsedBlueTime < blueTimer)
                {
                    // Only the first frame of a countdown sees exactly 0, so the bar is placed and
                    // shown once instead of following the object.
                    if (elapsedBlueTime == 0)
                    {
                        barParent.position = kidIllusionObject.transform.position + offset;
                        barParent.gameObject.SetActive(true);
                    }
                    elapsedBlueTime += Time.deltaTime;
                    // Moves the fill a Time.deltaTime fraction of the remaining gap each frame, so
                    // it approaches full width without reaching it within the countdown; at 60 fps
                    // about 63% of the gap is closed after one second.
                    filledBar.localScale = Vector3.Lerp(filledBar.localScale, bar.localScale, Time.deltaTime);
                }
                else
                {
                    Revert();
                }
            }

            // Checked after the blue handling, so if the countdown ends in a frame with red light
            // present, Revert runs and then Paint, leaving the state Painted.
            if (redLightHittingCollider)
            {
                Paint();
            }
        }

        private void UpdatePaintedState()
        {
            // In Painted the john object leads and the kid object and probe follow it, the reverse
            // of Normal.
            kidIllusionObject.transform.position = johnIllusionObject.transform.position + johnIllusionObjectOffset;
            lightCheckingCollider.transform.position = kidIllusionObject.transform.position - lightColliderOffset;

            if (blueLightHittingCollider)
            {
                Sculpt();
            }
        }

        /// <summary>
        /// Entered from Normal or Painted; the blue tint is added on top of whatever color the
        /// materials hold at that moment.
        /// </summary>
        private void Sculpt()
        {
            ChangeMaterials(true);
            
            kidIllusionObject.SetActive(false);
            johnIllusionObject.SetActive(true);

            foreach (var col in allColliders)
            {
                col.enabled = false;
            }
            
            CurrentState = States.Sculpted;
        }

        private void Paint()
        {
            ChangeMaterials(false);
            
            kidIllusionObject.SetActive(false);
            johnIllusionObject.SetActive(true);
            
            foreach (var col in allColliders)
            {
                col.enabled = true;
            }

            // Colors are reset from originalColors because ChangeMaterials(false) only writes back
            // the color it just read.
            for (int i = 0; i < johnObjectMaterials.Count; i++)
            {
                johnObjectMaterials[i].color = originalColors[i];
            }
            
            barParent.gameObject.SetActive(false);
            filledBar.localScale = new Vector3(0, bar.localScale.y, bar.localScale.z);
            elapsedBlueTime = 0;
            CurrentState = States.Painted;
        }

        /// <summary>
        /// Undoes Sculpt: shows the kid object again, re-enables colliders, restores colors and
        /// clears the countdown bar.
        /// </summary>
        private void Revert()
        {
            ChangeMaterials(false);
            
            kidIllusionObject.SetActive(true);
            johnIllusionObject.SetActive(false);
            foreach (var col in allColliders)
            {
                col.enabled = true;
            }

            for (int i = 0; i < johnObjectMaterials.Count; i++)
            {
                johnObjectMaterials[i].color = originalColors[i];
            }
            
            barParent.gameObject.SetActive(false);
            filledBar.localScale = new Vector3(0, bar.localScale.y, bar.localScale.z);
            elapsedBlueTime = 0;
            CurrentState = States.Normal;
        }

        /// <summary>
        /// With sediment true, adds 0.25 to each material's blue channel, so (0.5, 0.5, 0.4)
        /// becomes (0.5, 0.5, 0.65); with false, each color is left as it was.
        /// </summary>
        private void ChangeMaterials(bool sediment)
        {
            for (int i = 0; i < johnObjectRenderers.Length; i++)
            {
                Color johnColor = johnObjectRenderers[i].material.color;
                Color fullColor = johnColor;
            
                fullColor.b += .25f;
            
                johnObjectRenderers[i].material.color = sediment ? fullColor : johnColor;
            }
        }

        public enum States
        {
            Normal,
            Sculpted,
            Painted
        }
    }
}
