/*
 * Waits until referenced objects are active, or inactive, in the hierarchy, combining targets with
 * every-or-any logic. DoneExecuting rebuilds the resolved targetGameObjects list whenever its
 * count differs from targetObjects. Resolved compares each target's activeInHierarchy with
 * Inverse. EndState resolves the entries again and forces each one into the waited-for state.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class LogicCommand_ObjectActiveStatus : LogicCommand_Condition
    {
        public enum ActiveTriggerMode
        {
            IsActive,
            IsNotActive
        }

        public enum GroupMode
        {
            EveryTarget,
            AnyTarget
        }

        public Object[] targetObjects;
        [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
        public GroupMode groupTarget;
        public ActiveTriggerMode triggerMode;

        /// <summary>
        /// Resolved GameObjects in targetObjects order, with null entries left out.
        /// </summary>
        List<GameObject> targetGameObjects = new List<GameObject>();

        /// <summary>
        /// True in IsNotActive mode; a target matches when its activeInHierarchy differs from this
        /// value.
        /// </summary>
        bool Inverse
        {
            get { return triggerMode == ActiveTriggerMode.IsNotActive; }
        }

        public override bool DoneExecuting()
        {
            bool hasErrors = false;
            int amount = targetObjects.Length;
            // Null entries are skipped, which leaves the list shorter than targetObjects and so
            // rebuilds it on every poll.
            if (targetGameObjects.Count != targetObjects.Length)
            {
                targetGameObjects.Clear();
                for (int i = 0; i < amount; i++)
                {
                    if (targetObjects[i])
                    {
                        // Resolved before the spawner test so that the null check below can use
                        // it.
                        Transform transformResolve = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetObjects[i]);
                        // For a spawner target whose instance does not exist yet, the condition
                        // stays false until it resolves. Only GameObject entries are checked
                        // for a spawner.
                        if (hasErrors || (targetObjects[i] is GameObject && ((GameObject)targetObjects[i]).GetComponent<BaseSpawner>() != null))
                        {
                            if (transformResolve == null)
                            {
                                // Returning here leaves a partial list, and its count mismatch
                                // makes the next poll rebuild it from the start.
                                return false;
                            }
                        }
                        targetGameObjects.Add(transformResolve.gameObject);
                    }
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
                        // In IsNotActive mode Inverse is true, so any active target returns false.
                        if (targetGameObjects[i].activeInHierarchy == Inverse) return false;
                    }
                    // Every target matched; an empty list also returns true.
                    return true;

                case GroupMode.AnyTarget:
                    for (int i = 0; i < amount; i++)
                    {
                        // In IsActive mode the first target active in the hierarchy returns true.
                        if (targetGameObjects[i].activeInHierarchy != Inverse) return true;
                    }
                    return false;
                default: return false;
            }
        }

        /// <summary>
        /// Sets each resolved target with SetActive(!Inverse), so IsActive enables and IsNotActive
        /// disables; null entries and spawners without an instance are skipped.
        /// </summary>
        public override void EndState()
        {
            bool hasErrors = false;
            int amount = targetObjects.Length;
            for (int i = 0; i < amount; i++)
            {
                if (!targetObjects[i])
                {
                    continue;
                }
                Transform transformResolve = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetObjects[i]);
                if (hasErrors || (targetObjects[i] is GameObject && ((GameObject)targetObjects[i]).GetComponent<BaseSpawner>() != null))
                {
                    if (transformResolve == null)
                    {
                        continue;
                    }
                }
                
                transformResolve.gameObject.SetActive(!Inverse);
                
            }
        }

        public override string DebugTextInfo()
        {
            string description = "";

            description += "Wait for ";
            description += ListObjectNames(targetObjects, groupTarget == GroupMode.AnyTarget ? " or " : " and ");

            switch (triggerMode)
            {
                case ActiveTriggerMode.IsActive:
                    description += " to be active";
                    break;
                case ActiveTriggerMode.IsNotActive:
                    description += " to be inactive";
                    break;
            }

            return description;
        }
    }
}
