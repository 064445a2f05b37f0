/*
 * After spawn, moves transforms under the spawned item: either this spawner's direct children or
 * an explicit list. Setting Transform.parent keeps world positions, so the moved objects stay
 * where they were placed.
 */
using System.Collections.Generic;
using UnityEngine;
using brivatia;

namespace brivatia
{
    public class SpawnerLoadoutChildren : SpawnerLoadout
    {
        public enum Mode
        {
            UseSpawnerChildren,
            ListChildren
        }

        [SerializeField] Mode mode;
        [SerializeField] Transform[] children;

        public override void OnSpawned(SpawnableItem owner)
        {
            Transform t = owner.transform;

            switch (mode)
            {
                case Mode.UseSpawnerChildren:
                    {
                        // Children are copied to a list first, because reparenting while
                        // enumerating the transform would change the collection being walked.
                        var ownChildren = new List<Transform>();
                        foreach (Transform item in transform)
                        {
                            ownChildren.Add(item);
                        }

                        foreach (var item in ownChildren)
                        {
                            item.parent = t;
                        }
                    }
                    break;

                case Mode.ListChildren:
                    {
                        var count = children.Length;
                        for (int i = 0; i < count; i++)
                        {
                            children[i].parent = t;
                        }
                    }
                    break;
            }
        }

    }
}
