/*
 * Gives the spawned item's active mesh and skinned mesh renderers to a referenced SedimentChunk
 * and refreshes its melting. If the chunk cannot be found yet, a handler on OnGuidAdded applies
 * them once the referenced object appears.
 */
using UnityEngine;
using brivatia;
using Brivatia;

namespace brivatia
{
    public class SpawnerLoadoutRealityMeltCharacter : SpawnerLoadout
    {
        [ComponentGuidType(typeof(SedimentChunk))]
        public ComponentGuidReference sedimentChunkReference;

        public override void OnSpawned(SpawnableItem owner)
        {
            var resolved = sedimentChunkReference.GetComponent<SedimentChunk>();
            if (resolved == null)
            {
                sedimentChunkReference.OnGuidAdded += (gameObject) => SedimentChunkResolved(owner, gameObject.GetComponent<SedimentChunk>());
                return;
            }

            SedimentChunkResolved(owner, resolved);
        }

        private static void SedimentChunkResolved(SpawnableItem owner, SedimentChunk chunk)
        {
            // The owner may be destroyed before the chunk appears, so a null owner is ignored.
            if (owner == null)
                return;

            var meshRenderers = owner.GetComponentsInChildren<MeshRenderer>();
            var skinnedMeshRenderers = owner.GetComponentsInChildren<SkinnedMeshRenderer>();

            chunk.realityMeltingObjects = meshRenderers;
            chunk.realityMeltingSkinnedMeshes = skinnedMeshRenderers;
            chunk.RefreshRealityMelting();
        }
    }
}
