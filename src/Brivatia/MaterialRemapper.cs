/*
 * Swaps the materials of every Renderer under visualsParent for a set built by MaterialRemap while
 * wantedRemapped is true, and puts the saved originals back when it turns false or the component
 * is disabled. Update passes through the virtual OnUpdate, which a subclass can override to set
 * wantedRemapped before calling the base, and then to UpdateVisuals, which acts only when the
 * state changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace brivatia
{
	public class MaterialRemapper : MonoBehaviour
	{
        public bool wantedRemapped;

        [Header( "Search here for MeshRenderers" )]
        public Transform visualsParent;
        
        [Header("How we remap the visuals")]
        public MaterialRemap remapper;

        bool storedOriginals;
        bool isRemapped;

        Renderer[] renderers; // cache list
        /// <summary>
        /// Captured on the first OnRemap call and kept parallel to renderers by index, so a restore
        /// puts each array back on its own renderer.
        /// </summary>
        List<Material[]> originalMaterials = new List<Material[]>();

        void Update() {
            OnUpdate( Time.deltaTime );
        }

        public virtual void OnUpdate( float elapsed ) {
            UpdateVisuals();
        }

        void UpdateVisuals(bool forceOff = false ) {
            // we override to allow forced disable when pausing etc

            bool remap = wantedRemapped && !forceOff;

            if (remap && !isRemapped) {
                OnRemap(true);
                
            } else
            if(!remap && isRemapped) {
                OnRemap(false);
            }
        }
        
        // remap materials for renderers (uses instances not asset shared references)
        void  OnRemap(bool remap) {
            // calc and cache list
            if(renderers == null) {
                // Found once, including inactive children, and then reused, so renderers added
                // later are not picked up.
                renderers = visualsParent.GetComponentsInChildren<Renderer>(true);
            }

            for ( int index = 0; index < renderers.Length; index++) {
                Renderer renderer = renderers[index];

                if (renderer) {
                    // store originals if necessary
                    if( !storedOriginals) {
                        // access copied instance collection
                        originalMaterials.Add(renderer.materials);
                    }

                    // then swappo       
                    renderer.materials = remap ? remapper.CreateRemappedList(renderer.materials) : originalMaterials[index];
                }
            }

            // After the first pass the originals are never captured again, so they stay the
            // pre-remap set across later toggles.
            storedOriginals = true;
            isRemapped = remap;
        }

        void OnDisable()
        {
            // forceOff makes remap false, so a remapped set is restored; wantedRemapped is left as
            // it is, so re-enabling remaps again on the next Update.
            UpdateVisuals( true);
        }
    }		
}
