/*
 * Draws a line through a list of positions with a LineRenderer, either from debugTransforms while
 * buildNow is set or through SetPositions called by subclasses. The renderer is found or added on
 * first use. It gets a copy of the simple material tinted from a rotating palette, indexed by a
 * Counter shared by all instances, so successive trails get different colours.
 */
using System;
using System.Collections.Generic;
using Brivatia;
using UnityEngine;

namespace brivatia
{
    [ExecuteAlways]
    public class DebugTrailMaker : MonoBehaviour
    {
        //
        // Params
        //

        [Range(0f,10f)]
        public float width = 1f;

        public bool buildNow = false;

        public List<Transform> debugTransforms = null;

        // Local
        LineRenderer lineRenderer;

        /// <summary>
        /// Static, so it is shared by every trail; it only advances when a material was created.
        /// </summary>
        static int Counter = 0;


        void Update()
        {
            OnUpdate(Time.deltaTime);
        }

        public virtual void OnUpdate(float elapsed)
        {
            // buildNow is never cleared here, so the line is rebuilt every frame while it stays
            // set; debugTransforms must then be non-null with no missing entries.
            if (buildNow)
            {
                List<Vector3> positions = new List<Vector3>();
                for (int i = 0; i < debugTransforms.Count; i++)
                {
                    positions.Add(debugTransforms[i].position);
                }

                SetPositions(positions, width);
            }
        }

        public void SetVisible(bool show)
        {
            if (lineRenderer)
            {
                lineRenderer.enabled = show;
            }
        }


        public static Material CreateNewMaterial(Color colour)
        {
            // Returns a tinted copy of the material from the settings, leaving that source
            // untouched, or null when none is available.
            if (SomervilleGameSettings.GetSimpleMaterial(out Material newMaterial))
            {
                newMaterial = new Material(newMaterial) { color = colour };
                return newMaterial;
            }
            return null;
        }


        public void SetPositions(List<Vector3> positions, float _width)
        {
            if (lineRenderer == null)
            {
                lineRenderer = gameObject.GetComponent<LineRenderer>();
                if (lineRenderer == null)
                {
                    lineRenderer = gameObject.AddComponent<LineRenderer>();
                }

                // Colour
                List<Color> colourOptions = new List<Color>()
                {
                    ColourLibrary.Blue.Azure,
                    ColourLibrary.Red.Bright,
                    ColourLibrary.Blue.Baby,
                    ColourLibrary.Red.Burgandy,
                    ColourLibrary.Blue.Cobalt,
                    ColourLibrary.Red.Cadmium,
                    ColourLibrary.Blue.Cornflower,
                    ColourLibrary.Red.Desire,
                    ColourLibrary.Blue.Olympic,
                    ColourLibrary.Red.Ferrari,
                    ColourLibrary.Blue.Sapphire,
                    ColourLibrary.Red.Indian
                };

                // With 12 colours, Counter 13 picks index 1, ColourLibrary.Red.Bright.
                int colourIndex = Counter % colourOptions.Count;

                Material newMaterial = CreateNewMaterial(colourOptions[colourIndex]);
                if (newMaterial)
                {
                    lineRenderer.material = newMaterial;
                    Counter++;
                }
            }

            lineRenderer.positionCount = positions.Count;
            lineRenderer.SetPositions(positions.ToArray());
            lineRenderer.startWidth = lineRenderer.endWidth = _width;
        }
    }
}
