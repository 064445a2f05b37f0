using System.Collections.Generic;
using UnityEngine;

namespace brivatia {
	public class MaterialRemap : MonoBehaviour {
        /// <summary>
        /// With no from list and exactly one target material, every material is replaced except
        /// those on the ignore list.
        /// </summary>
        [Header("Find these materials - leave blank to replace all materials")]
        public List<Material> fromMaterials;
        [Header("... and replace with these materials")]
        public List<Material> toMaterials;
        [Header("Don't change these materials")]
        public List<Material> ignoreMaterials;

        [Header("Materials are compared using name values - we remove the '(Instance)' from instances before comparing")]
        public bool removeInstanceFromMaterialNames = true;
        const string instanceText = " (Instance)";

        string PreprocessMaterialName( string materialInstanceName ) {
            // Material instances have a name have (Instance) appended onto the end - we need to remove this to compare instance names vs asset names
            if( removeInstanceFromMaterialNames && materialInstanceName.EndsWith( instanceText ) ) {
                materialInstanceName = materialInstanceName.Replace( instanceText, "" );
            }

            return materialInstanceName;
        }

        bool ShouldIgnoreMaterial( string processedMaterialName) {
            for ( int index = 0; index < ignoreMaterials.Count; index++) {
                if( ignoreMaterials[index] && ignoreMaterials[index].name.Equals( processedMaterialName)) {
                    // material is in our ignore list

                    return true;
                }
            }

            // it's not in the ignore list
            return false;
        }

        int FindNameIndex( string materialInstanceName) {
            materialInstanceName = PreprocessMaterialName( materialInstanceName );

            for( int index = 0; index < fromMaterials.Count; index++) {
                // Matching is by name, so any material asset with the same name counts as a match.
                if(fromMaterials[ index ] != null && fromMaterials[index].name.Equals( materialInstanceName)) {
                    return index;
                }
            }

            return -1;
        }

        public Material[] CreateRemappedList( Material[] originals ) {
            // copy list and return - always copy as we can't change original array, we expect to be a modified array
            Material[] result = new Material[ originals.Length ];
            
            for ( int index = 0; index < originals.Length; index++) {
                // Any other setup maps by index, so toMaterials needs at least as many entries as
                // fromMaterials.
                if(fromMaterials.Count == 0  && toMaterials.Count == 1) {

                    if( ignoreMaterials.Count == 0  || !ShouldIgnoreMaterial( PreprocessMaterialName( originals[ index ].name))){
                        // blanket swap for all
                        result[index] = toMaterials[0];
                    } else {
                        // it's on our ignore list so keep original
                        result[index] = originals[index];
                    }
                } else {
                    // find out name
                    int fromIndex = FindNameIndex( originals[ index ].name );

                    if(fromIndex != -1) {
                        result[ index ] = toMaterials[ fromIndex ];
                    } else {
                        // not found - keep original
                        result[ index ] = originals[ index ];
                    }
                }
            }

            return result;
        }
    }		
}
