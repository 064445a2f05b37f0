/*
 * Sediment whose shape reacts to how close the held charge input is to three tuned frequencies,
 * while charge power is positive and the player is in the zone. Near solidFrequency it flattens to
 * a fixed height. Near shapeFrequency it hides its renderer and cycles through shape objects. Near
 * critterFrequency its height jitters randomly; otherwise it eases down to a minimal height. Every
 * branch except shape cycling calls ResetShapes, which shows the renderer again and hides the
 * shapes.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RedChargeTargetSediment : RedChargeTarget_Dane
    {
        [SerializeField, Range(0, 1)]
        private float solidFrequency = 0.2f;
        private enum eStates { UnchargedBlob, Solid, Shapes, Critter}
        [SerializeField, Range(0, 1)]
        private float shapeFrequency = 0.5f;
        [SerializeField]
        private float calmDownRate = 2.0f;
        [SerializeField, Range(0, 1)]
        private float critterFrequency = 0.8f;
        [SerializeField]
        private float randomHeightVariation = 3.0f;
        [SerializeField]
        private float lowFequencyHeight = 0.25f;
        [SerializeField]
        List<GameObject> shapes = new List<GameObject>();
        [SerializeField]
        float shapeshiftingTimer = 0.25f;

        private Renderer myRenderer;
        private GameObject activeShape;
        private eStates currentState;
        private float minimumHeight = 0.01f;
        private float elapsedShapeshiftingTime = 0;
        /// <summary>
        /// Index of the shape whose turn it is; it wraps to zero after the last shape.
        /// </summary>
        private int index = 0;

        void Start()
        {
            myRenderer = GetComponent<Renderer>();
        }

        override protected void Update()
        {
            base.Update();
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                // Reads into the inherited input field, which base.Update has already filled this
                // frame.
                AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out input, InputControllerSomerville.eTrigger.OnHeld);
                // Despite its name, this holds the local scale, and only its y component is
                // changed.
                var newPos = transform.localScale;
                if (ProtoChargePower.currentRedChargePower > 0 && Zone.IsInside(AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform.position))
                {
                    // The bands are tested in order and can overlap. With the defaults 0.2, 0.5
                    // and 0.8 and a threshold of 0.3, input 0.4 lies within both the 0.2 and 0.5
                    // bands and takes the solid branch.
                    var threshold = 0.3f;
                    if (Mathf.Abs(solidFrequency - input) < threshold)
                    {
                        newPos.y = lowFequencyHeight;
                        transform.localScale = newPos;
                        ResetShapes();
                    }
                    else if (Mathf.Abs(shapeFrequency - input) < threshold)
                    {
                        myRenderer.enabled = false;
                        // Each shape shows for shapeshiftingTimer seconds. The frame the timer
                        // runs out advances the index and zeroes the timer, and the next shape
                        // appears on the following frame.
                        if(elapsedShapeshiftingTime < shapeshiftingTimer)
                        {
                            // Zero elapsed time marks the start of a shape's turn, including right
                            // after ResetShapes.
                            if(elapsedShapeshiftingTime == 0)
                            {
                                foreach (GameObject s in shapes)
                                {
                                    s.SetActive(false);
                                }
                                // Needs at least one entry in shapes.
                                activeShape = shapes[index];
                                activeShape.SetActive(true);
                            }
                            elapsedShapeshiftingTime += Time.deltaTime;
                        }
                        else
                        {
                            // With three shapes the index runs 0, 1, 2 and back to 0.
                            if(index >= shapes.Count-1)
                            {
                                index = 0;
                            }
                            else
                            {
                                ++index;
                            }
                            elapsedShapeshiftingTime = 0;
                        }
                    }
                    else if (Mathf.Abs(critterFrequency - input) < threshold)
                    {
                        // A new height between 0.01 and randomHeightVariation is picked every
                        // frame, which makes the sediment flicker.
                        newPos.y = Random.Range(minimumHeight, randomHeightVariation);
                        transform.localScale = newPos;
                        ResetShapes();
                    }
                    else
                    {
                        newPos.y = minimumHeight;
                        // Eases toward the minimal height by a deltaTime fraction of the gap,
                        // about 1.7 percent per frame at 60 fps.
                        transform.localScale = Vector3.Lerp(transform.localScale, newPos, Time.deltaTime);
                        ResetShapes();
                    }
                }
                else
                {
                    newPos.y = minimumHeight;
                    transform.localScale = Vector3.Lerp( transform.localScale, newPos, Time.deltaTime);
                    ResetShapes();
                }
            }
        }

        private void ResetShapes()
        {
            foreach (GameObject s in shapes)
            {
                s.SetActive(false);
            }
            myRenderer.enabled = true;
            elapsedShapeshiftingTime = 0;
        }
    }
}
