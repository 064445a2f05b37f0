/*
 * Hides a spawned character's skinned mesh parts that are not named in this asset's list.
 * OnApplyVisuals walks the active SkinnedMeshRenderers under the owner's spawned animator and
 * disables each one whose shared mesh name is missing from skinnedMeshes. UIDescription supplies
 * an editor label.
 */
using UnityEngine;
using brivatia;
using System.Collections.Generic;

namespace brivatia
{
    [CreateAssetMenu(fileName = "vlo_", menuName = "_Somerville/CharacterVisualsLoadout")]
    public class CharacterVisualsLoadout : ScriptableObject
    {
        [Header("We explicitly say which renderers to include - USE LOWER CASE ONLY")]
        public List<string> skinnedMeshes;

        public string UIDescription
        {
            get
            {
                if (!string.IsNullOrEmpty(description))
                    return description;

                return this.name;
            }
        }

        [Header("Optional description of visuals for editor UI")]
        public string description = "";


        public void OnApplyVisuals(EntityAnimated owner)
        {
            // A null or empty list leaves every renderer as it is rather than hiding them all.
            if (skinnedMeshes == null || skinnedMeshes.Count == 0)
                return;

            var renderers = owner.SpawnedAnimatorInstance.GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] && renderers[i].sharedMesh)
                {
                    var meshName = renderers[i].sharedMesh.name.ToLower();

                    // Only the mesh name is lowercased, so an entry "Body" never matches.
                    // Renderers are only disabled here, never re-enabled.
                    if (!skinnedMeshes.Contains(meshName))
                        renderers[i].enabled = false;
                }
            }
        }
    }
}
