/*
 * Adds a character to or removes it from a HiveMind's membership. The character is looked up from
 * `m_Character` on every run. The change goes through that character's EntityComponentHiveMindUser
 * component. If the character does not resolve or lacks the component, nothing changes, and the
 * command still reports done.
 */
using UnityEngine;

namespace brivatia
{
  public class LogicCommand_HiveMindGroup : LogicCommand_Action
  {
    public enum eMode
    {
      JoinHiveMindGroup,
      LeaveHiveMindGroup
    };

    public eMode mode = eMode.JoinHiveMindGroup;
    public HiveMind hiveMind;
    public Object m_Character;

    public override bool DoneExecuting()
    {
      // The result is not cached, so each run looks the character up again.
      EntityAnimated entity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityAnimated>(m_Character, false);

      if (entity)
      {
        AddOrRemovePlayerToHiveMind(entity);
      }

      return true;
    }

    private void AddOrRemovePlayerToHiveMind(EntityAnimated entity)
    {
      EntityComponentHiveMindUser hiveEntity = entity.GetEntityComponent<EntityComponentHiveMindUser>();
      if (hiveEntity)
      {
        // Membership changes only through ManuallyChangeMembership, with true to join and false to
        // leave.
        switch (mode)
        {
          case eMode.JoinHiveMindGroup:
            hiveMind.membership.ManuallyChangeMembership(hiveEntity, true);
            break;

          case eMode.LeaveHiveMindGroup:
            hiveMind.membership.ManuallyChangeMembership(hiveEntity, false);
            break;
        }
      }
    }

    public override string DebugTextInfo()
    {
      switch (mode)
      {
        case eMode.JoinHiveMindGroup:
          // The debug text uses the inspector object's name, not the resolved entity's.
          return "<color=yellow>" + m_Character.name + "</color> join HiveMind <color=yellow>" + hiveMind.name + "</color>";
        case eMode.LeaveHiveMindGroup:
          return "<color=yellow>" + m_Character.name + "</color> leave HiveMind <color=yellow>" + hiveMind.name + "</color>";
      }

      return string.Empty;
    }
  }
}
