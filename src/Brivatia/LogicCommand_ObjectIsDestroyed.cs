/*
 * Waits until referenced objects are destroyed, combining targets with every-or-any logic.
 * DoneExecuting resolves each entry once into targetGameObjects and holds null for entries that
 * did not resolve. Resolved treats null or destroyed slots as gone through Unity's bool
 * conversion. EndState destroys the resolved objects instead of waiting for them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ObjectIsDestroyed : LogicCommand_Condition
    {
        public enum GroupMode
        {
            EveryTarget,
            AnyTarget
        }

        public Object[] targetObjects;
        [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
        public GroupMode groupTarget;

        List<GameObject> targetGameObjects = new List<GameObject>();

        public override bool DoneExecuting()
        {
            bool hasErrors = false;
            int amount = targetObjects.Length;
            if (targetGameObjects.Count != targetObjects.Length)
            {
                targetGameObjects.Clear();
                for (int i = 0; i < amount; i++)
                {
                    Transform transformResolve = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetObjects[i]);
                    // A spawner whose instance does not exist yet keeps the condition false and
                    // leaves a partial list, which is rebuilt on the next poll.
                    if (hasErrors || ((targetObjects[i] as GameObject) && ((GameObject)targetObjects[i]).GetComponent<BaseSpawner>() != null))
                    {
                        if (transformResolve == null)
                        {
                            return false;
                        }
                    }
                    // An unresolved non-spawner entry is stored as null, which Resolved already
                    // counts as destroyed; storing it keeps the count equal, so the list is not
                    // rebuilt.
                    targetGameObjects.Add(transformResolve ? transformResolve.gameObject : null);
                }
            }

            return Resolved();
        }

        bool Resolved()
        {
            int amount = targetGameObjects.Count;

            switch (groupTarget)
            {
                case GroupMode.EveryTarget:
                    for (int i = 0; i < amount; i++)
                    {
                        // Any live object makes EveryTarget false; an empty list returns true.
                        if (targetGameObjects[i]) return false;
                    }
                    return true;

                case GroupMode.AnyTarget:
                    for (int i = 0; i < amount; i++)
                    {
                        // The first null or destroyed slot satisfies AnyTarget.
                        if (targetGameObjects[i] == false) return true;
                    }
                    return false;
                default: return false;
            }
        }

        public override void EndState()
        {
            bool hasErrors = false;
            int amount = targetObjects.Length;
            for (int i = 0; i < amount; i++)
            {
                Transform transformResolve = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetObjects[i]);
                if (hasErrors || ((targetObjects[i] as GameObject) && ((GameObject)targetObjects[i]).GetComponent<BaseSpawner>() != null))
                {
                    if (transformResolve == null)
                    {
                        continue;
                    }
                }

                if (transformResolve)
                {
                    // Object.Destroy takes effect at the end of the frame rather than immediately.
                    Destroy(transformResolve.gameObject);
                }
            }
        }

        public override string DebugTextInfo()
        {
            return "Wait for " + ListObjectNames(targetObjects, groupTarget == GroupMode.AnyTarget ? " or " : " and ") + " to be destroyed";
        }
    }
}
