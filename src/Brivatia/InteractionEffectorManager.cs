/*
 * Keeps up to four effectors in a ring of Vector4s, each holding a position in xyz and a strength
 * in w, and publishes them as a global shader array. Each SpawnEffector coroutine takes the next
 * slot, overwriting the oldest, and fades w from 1 to 0 over 1/animSpeed seconds. It must be run
 * through StartCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public static class InteractionEffectorManager
    {
        const int MAX_EFFECTORS = 4;

        static Vector4[] interactionEffectors = new Vector4[MAX_EFFECTORS];
        static int effectorCounter = 0;

        public static IEnumerator SpawnEffector(Vector3 position, float animSpeed = 1f)
        {
            // The counter only grows, so the slot cycles through 0 to 3. The fifth spawn (counter
            // 4) reuses slot 0.
            int index = effectorCounter++ % MAX_EFFECTORS;

            interactionEffectors[index].x = position.x;
            interactionEffectors[index].y = position.y;
            interactionEffectors[index].z = position.z;

            float t = 0;
            while (t < 1f)
            {
                t += Time.deltaTime * animSpeed;
                // MoveTowards(1, 0, t) equals 1 - t, clamped at 0. For example, t = 0.25 gives w =
                // 0.75.
                interactionEffectors[index].w = Mathf.MoveTowards(1f, 0f, t);

                yield return null;

                // The array is published after each yield, so the final w of 0 is sent before the
                // loop ends.
                UpdateEffectors();
            }
        }

        static void UpdateEffectors()
        {
            Shader.SetGlobalVectorArray("_GLOBAL_InteractionEffectors", interactionEffectors);
        }
    }
}
