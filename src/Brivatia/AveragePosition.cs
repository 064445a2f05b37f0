/*
 * Moves this object each frame to the mean world position of a set of targets, but only once the
 * game and main player are ready.
 */
using UnityEngine;

namespace brivatia
{
    public class AveragePosition : MonoBehaviour
    {
        [SerializeField] Object[] targetObjects;

        bool initialised;
        Transform my;
        Transform[] targets;

        void Update()
        {
            if (AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                int cnt = targetObjects.Length;

                // Targets are resolved only on the first ready frame. An entry that fails to
                // resolve then stays null and is left out of the average from then on.
                if (!initialised)
                {
                    my = transform;
                    targets = new Transform[cnt];

                    for (int i = 0; i < cnt; i++)
                    {
                        targets[i] = targetObjects[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>();
                    }

                    initialised = true;
                }

                Vector3 p = Vector3.zero;
                int used = 0;
                for (int i = 0; i < cnt; i++)
                {
                    if (targets[i])
                    {
                        used++;
                        p.x += targets[i].position.x;
                        p.y += targets[i].position.y;
                        p.z += targets[i].position.z;
                    }
                }
                // If no target resolved, the object stays where it is.
                if (used == 0)
                {
                    return;
                }
                // For example, targets at x=0 and x=4 plus one unresolved target give used=2, so x
                // becomes 2.
                p.x /= used;
                p.y /= used;
                p.z /= used;
                my.position = p;
            }
        }
    }
}
