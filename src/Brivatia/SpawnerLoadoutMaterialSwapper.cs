/*
 * Replaces materials by name on the spawned item's active skinned mesh renderers. The search and
 * replace lists are paired by index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutMaterialSwapper : SpawnerLoadout
    {
        public List<Material> search;
        public List<Material> replace;

        /// <summary>
        /// Strips the " (Instance)" suffix that instanced materials carry so they match their
        /// source names. Returns -1 when nothing matches.
        /// </summary>
        int FindMaterialNamed(string name, List<Material> materials)
        {
            name = name.Replace(" (Instance)", "");
            for (int i = 0; i < materials.Count; i++)
            {
                if (materials[i] && materials[i].name.Equals(name))
                {
                    return i;
                }
            }

            return -1;
        }

        List<Material> DoSearchReplace(Material[] materials)
        {
            var mats = new List<Material>();
            for (int j = 0; j < materials.Length; j++)
            {
                var mat = materials[j];
                var foundIndex = FindMaterialNamed(mat.name, search);
                if (foundIndex != -1)
                {
                    // Example: "Rust (Instance)" matching search[2] is replaced by replace[2].
                    // Materials with no match are kept as they are.
                    mat = replace[foundIndex];
                }
                mats.Add(mat);
            }

            return mats;
        }

        public override void OnSpawned(SpawnableItem owner)
        {
            // Lists of unequal length would break the index pairing, so no swap is made at all.
            if (search.Count != replace.Count)
                return;

            var renderers = owner.GetComponentsInChildren<SkinnedMeshRenderer>();

            foreach (var renderer in renderers)
            {
                renderer.materials = DoSearchReplace(renderer.materials).ToArray();
            }
        }
    }
}
