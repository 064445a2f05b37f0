/*
 * Polls a set of electrical conduits and reports done once they pass the chosen power or
 * connection test. Each poll resolves the inspector objects into ElectricalConduit components in
 * the cached `conduits` array. Resolved then feeds each one through CheckUse and combines the
 * answers by group mode. The connection conduit is looked up only once, when that array is
 * created, so a failed lookup for it stays null on every later poll.
 */
using UnityEngine;

namespace brivatia
{
  /// <summary>
  /// Waits until the listed conduits meet the chosen power or connection test. Targets are resolved
  /// on the first poll and reused afterwards; any that fail to resolve are retried on later polls.
  /// </summary>
  public class LogicCommand_ElectricalConduitStatus : LogicCommand_Condition
  {
    /// <summary>
    /// With an empty target list, EveryTarget passes at once because its loop never runs, while
    /// AnyTarget never passes.
    /// </summary>
    public enum GroupMode { EveryTarget, AnyTarget }
    public enum UseMode {
      HasPower,
      DoesNotHavePower,

      /// <summary>
      /// The connection modes start at 10 so the ConditionalHide on `connection` (greater than 9)
      /// shows that field only for these two modes.
      /// </summary>
      IsConnectedTo = 10,
      IsNotConnectedTo
    };
    public Object[] electricalConduits;
    [ConditionalHide("arrayLength", ConditionalHideAttribute.Comparer.GreaterThan, 1)] public GroupMode groupTarget = GroupMode.EveryTarget;
    public UseMode useMode = UseMode.HasPower;
    [ConditionalHide("useMode", ConditionalHideAttribute.Comparer.GreaterThan, 9)] public Object connection;
    /// <summary>
    /// Stays null until the first poll, then holds one slot per entry of `electricalConduits` at
    /// that time, filled as each entry resolves.
    /// </summary>
    private ElectricalConduit[] conduits;
    private ElectricalConduit connectionConduit;

    public override bool DoneExecuting()
    {
      int conduitsLength = electricalConduits.Length;
      // A conduit that fails to resolve here is retried on each later poll.
      if (conduits == null)
      {
        conduits = new ElectricalConduit[conduitsLength];
        // Resolved only here, alongside the array, and never retried on later polls.
        connectionConduit = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<ElectricalConduit>(connection, false);
      }
      for (int i = 0; i < conduitsLength; i++)
      {
        if (conduits[i] == null)
        {
          conduits[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<ElectricalConduit>(electricalConduits[i], false);
        }
      }
      return Resolved();
    }

    private bool Resolved()
    {
      int conduitsLength = conduits.Length;
      // Under EveryTarget a single unresolved slot keeps the condition false, since CheckUse
      // rejects null; for example, two powered conduits and one unresolved give false for
      // HasPower.
      switch (groupTarget)
      {
        case GroupMode.EveryTarget:
          for (int i = 0; i < conduitsLength; i++)
          {
            if (!CheckUse(conduits[i]))
            {
              return false;
            }
          }
          return true;
        // Returns on the first conduit that passes, so the rest are not tested.
        case GroupMode.AnyTarget:
          for (int i = 0; i < conduitsLength; i++)
          {
            if (CheckUse(conduits[i]))
            {
              return true;
            }
          }
          return false;
        default:
          return false;
      }
    }

    private bool CheckUse(ElectricalConduit conduit)
    {
      // A conduit not yet resolved meets no test.
      if (conduit == null)
      {
        return false;
      }
      switch (useMode)
      {
        case UseMode.HasPower:
          return conduit.isConnectedToLivePowerSource;
        case UseMode.DoesNotHavePower:
          return !conduit.isConnectedToLivePowerSource;
        case UseMode.IsConnectedTo:
          // Both connection modes compare against `connectionConduit`, the value cached on the
          // first poll.
          return conduit.IsConnectedTo(connectionConduit);
        case UseMode.IsNotConnectedTo:
          return !conduit.IsConnectedTo(connectionConduit);
      }
      return false;
    }

    public override string DebugTextInfo()
    {
      string debugDetails = "Wait for ";
      // Targets are joined with " or " for AnyTarget and " and " otherwise, so the text reads like
      // the test.
      debugDetails += ListObjectNames(electricalConduits, groupTarget == GroupMode.AnyTarget ? " or " : " and ");
      switch (useMode)
      {
        case UseMode.HasPower:
          debugDetails += " to have Power";
          break;
        case UseMode.DoesNotHavePower:
          debugDetails += " to stop having Power";
          break;
        case UseMode.IsConnectedTo:
          // The connection modes name `connection` itself, the inspector object rather than the
          // resolved conduit.
          debugDetails += " to be connected to <color=yellow>" + connection.name + "</color>";
          break;
        case UseMode.IsNotConnectedTo:
          debugDetails += " to stop being connected to <color=yellow>" + connection.name + "</color>";
          break;
      }
      return debugDetails;
    }
  }
}
