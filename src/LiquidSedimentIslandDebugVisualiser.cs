/*
 * During play mode, draws a sphere at every node of each island in the assigned puddle, in the
 * puddle's local space. Each island gets its own colour.
 */
using UnityEngine;

using Brivatia;
using Unity.Mathematics;

public class LiquidSedimentIslandDebugVisualiser : MonoBehaviour
{
    public SedimentPuddle sedimentPuddle;

    void OnDrawGizmos()
    {
        if(Application.isPlaying && sedimentPuddle && sedimentPuddle.isActiveAndEnabled)
        {
            Gizmos.matrix = sedimentPuddle.transform.localToWorldMatrix;

            // The global Random state is saved here and restored after drawing, so the gizmo
            // seeding does not disturb other users of Random.
            var oldState = UnityEngine.Random.state;

            for(int islandIndex = 0; islandIndex < sedimentPuddle.islandCount; islandIndex++)
            {
                var island = sedimentPuddle.islandDescriptions[islandIndex];
                // Seeding with the island index keeps each island's colour stable from frame to
                // frame.
                UnityEngine.Random.InitState(islandIndex);

                // Frozen islands get saturation 0 to 0.5, and the others get 0.5 to 1.
                Gizmos.color = UnityEngine.Random.ColorHSV(0f, 1.0f, island.isFrozen ? 0f : 0.5f, island.isFrozen ? 0.5f : 1.0f);

                foreach (var nodeIndex in island.nodeIndices)
                {
                    Gizmos.DrawSphere(new float3(sedimentPuddle.nodeStaticStateContainer[nodeIndex].localPosition), sedimentPuddle.minDistanceBetweenPoints * 0.5f);
                }
            }

            UnityEngine.Random.state = oldState;
        }
    }
}
