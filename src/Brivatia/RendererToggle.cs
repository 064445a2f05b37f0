/*
 * Each press of the toggle key flips between showing the MeshRenderers under the optionA objects
 * and those under the optionB objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class RendererToggle : MonoBehaviour
    {
        public KeyCode toggleKey = KeyCode.T;


        public List<GameObject> optionA;
        public List<GameObject> optionB;

        /// <summary>
        /// Parity picks the visible set: even shows A and odd shows B. Before the first press
        /// nothing is changed.
        /// </summary>
        private int counter = 0;

        // Update is called once per frame
        void Update()
        {
            if(Input.GetKeyDown(toggleKey))
            {
                counter++;
                UpdateVisuals();
            }
        }

        private void UpdateVisuals()
        {
            foreach (GameObject optionAObject in optionA)
            {
                // The first press makes counter 1, which hides A and shows B.
                SetMeshesVisible((counter & 1) == 0, optionAObject);
            }

            foreach (GameObject optionBObject in optionB)
            {
                SetMeshesVisible((counter & 1) == 1, optionBObject);
            }
        }

        private void SetMeshesVisible(bool visible, GameObject parent)
        {
            // Covers the parent and all its descendants; by default Unity skips renderers on
            // inactive objects.
            MeshRenderer[] meshes = parent.GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer m in meshes)
            {
                m.enabled = visible;
            }
        }
    }
}
