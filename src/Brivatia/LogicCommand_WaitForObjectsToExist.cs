/*
 * Condition that resolves every listed reference to a Transform again on each poll, so objects
 * that appear later are found, and passes when all of them or, with AnyTarget, at least one
 * resolve.
 */
using UnityEngine;

namespace brivatia
{
public class LogicCommand_WaitForObjectsToExist : LogicCommand_Condition
{
    public enum GroupMode { EveryTarget, AnyTarget };
    public UnityEngine.Object[] objects;
    [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
    public GroupMode groupTarget;
    
    public override bool DoneExecuting()
    {
        int length = objects.Length;
        // With an empty list, EveryTarget passes at once and AnyTarget never does.
        switch (groupTarget)
        {
            case GroupMode.EveryTarget:
                for (int i = 0; i < length; i++)
                {
                    // Stops at the first missing object, so later entries are not resolved on that
                    // poll.
                    if (ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(objects[i]) == null)
                    {
                        return false;
                    }
                }
                return true;
            case GroupMode.AnyTarget:
                for (int i = 0; i < length; i++)
                {
                    if (ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(objects[i]) != null)
                    {
                        return true;
                    }
                }
                return false;
        }
        return false;
    }


    public override string DebugTextInfo()
    {
        return "Wait for " + ListObjectNames(objects, " and ") + " to exist.";
    }
}
}
