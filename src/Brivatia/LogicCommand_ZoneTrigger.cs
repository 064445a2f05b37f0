/*
 * Condition that waits until the player, or a list of referenced objects, is inside or outside
 * zone. Targets are kept as Transforms between polls: the player's PositionTracker is re-read on
 * every poll, while listed references are all resolved again on each poll until one attempt finds
 * every one of them. Resolved then checks each target's position against the zone, needing all
 * targets or, with AnyTarget, just one.
 */
using UnityEngine;

namespace brivatia
{
public class LogicCommand_ZoneTrigger : LogicCommand_Condition
{
    public enum GroupMode { EveryTarget, AnyTarget };
    [Tooltip("Leave null if player.")]
    public UnityEngine.Object[] targetsIfNotPlayer;
    [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)]
    public GroupMode groupTarget;
    public enum ZoneTriggerMode { Enters, Exits };
    public ZoneTriggerMode triggerMode = ZoneTriggerMode.Enters;
    [AddButton(AddTo.NewChild)]
    public ZoneBase zone;

    /// <summary>
    /// Set true before each resolve attempt and cleared by any reference that fails, which makes
    /// the next poll try the whole list again.
    /// </summary>
    bool allTargetsResolved;
    Transform[] targetTransforms = null;
    
    public override bool DoneExecuting()
    {
        bool targetIsPlayer = targetsIfNotPlayer == null || targetsIfNotPlayer.Length == 0;

        if (targetIsPlayer && !AppManagerSomerville.IsGameAndMainPlayerReady)
            return false; // Not safe to check for the player yet.

        if (targetTransforms == null || !allTargetsResolved)
        {
            allTargetsResolved = true;

            // If no player entity exists yet, targetTransforms stays null and the condition
            // waits.
            if (targetIsPlayer)
            {
                // Default takes the player, if they are not null.
                if (AppManagerSomerville.Helper_PlayerEntity)
                    targetTransforms = new Transform[] { AppManagerSomerville.Helper_PlayerEntity.PositionTracker };
            }
            else
            {
                int length = targetsIfNotPlayer.Length;
                targetTransforms = new Transform[length];
                for (int i = 0; i < length; i++)
                {
                    // Every slot is resolved again, including ones found before, and a null result
                    // keeps allTargetsResolved false.
                    targetTransforms[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(targetsIfNotPlayer[i], true);
                    if (targetTransforms[i] == null)
                        allTargetsResolved = false;
                }
            }
        }

        // Re-read every poll so the check follows the current player entity; when the player
        // exists the array was created above, so slot 0 is there.
        if (targetIsPlayer && AppManagerSomerville.Helper_PlayerEntity)
            targetTransforms[0] = AppManagerSomerville.Helper_PlayerEntity.PositionTracker;

        return targetTransforms != null && Resolved();
    }
    /// <summary>
    /// EveryTarget fails on an unresolved target, while AnyTarget skips it.
    /// </summary>
    bool Resolved()
    {
        int length = targetTransforms.Length;
        switch (groupTarget)
        {
            case GroupMode.EveryTarget:
                for (int i = 0; i < length; i++)
                {
                    if (targetTransforms[i] == null ||
                        !ZoneCompare(targetTransforms[i].position))
                    {
                        return false;
                    }
                }
                return true;
            case GroupMode.AnyTarget:
                for (int i = 0; i < length; i++)
                {
                    if (targetTransforms[i] && ZoneCompare(targetTransforms[i].position))
                    {
                        return true;
                    }
                }
                return false;
        }
        return false;
    }
    /// <summary>
    /// With no zone both modes return false, so the condition cannot pass, even for Exits.
    /// </summary>
    bool ZoneCompare(Vector3 position)
    {
        if (zone == null)
            return false; // Missing zone.

        switch (triggerMode)
        {
            case ZoneTriggerMode.Enters:
                return zone.IsInside(position);
            case ZoneTriggerMode.Exits:
                return !zone.IsInside(position);
        }
        return false;
    }

    /// <summary>
    /// Names the targets and the zone, or shows an error line when zone is unset.
    /// </summary>
    public override string DebugTextInfo()
    {
        string s = "";

        if (zone)
        {
            s += "Wait for ";

            if (targetsIfNotPlayer == null || targetsIfNotPlayer.Length == 0)
                s += "the Player Character";
            else
                s += ListObjectNames(targetsIfNotPlayer, groupTarget == GroupMode.AnyTarget ? " or " : " and ");

            switch (triggerMode)
            {
                case ZoneTriggerMode.Enters:
                    s += " to enter <color=yellow>" + zone.name + "</color>";
                    break;
                case ZoneTriggerMode.Exits:
                    s += " to exit <color=yellow>" + zone.name + "</color>";
                    break;
            }
        }
        else
        {
            s += "<color=red>ERROR: Zone cannot be empty</color>";
        }

        return s;
    }
}
}
