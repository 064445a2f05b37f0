/*
 * Polls each placement goal user's goalInUse flag until it matches the trigger mode. On its first
 * call DoneExecuting resolves the authored references to PlacementGoalUser components and caches
 * them. Resolved then checks that cache on this call and every later one.
 */
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Condition that waits on attachment of placement goal users, or on their detachment when
	/// triggerMode is IsNotAttached, for every target or any one per groupTarget.
	/// </summary>
	public class LogicCommand_PlacementGoalUserStatus : LogicCommand_Condition
	{
		public Object[] placementGoalUsers;
		public GroupMode groupTarget;
		public TriggerMode triggerMode;
		
		/// <summary>
		/// Filled once, on the first DoneExecuting call, and not rebuilt afterwards, so later edits
		/// to placementGoalUsers are not picked up.
		/// </summary>
		private PlacementGoalUser[] _users;
		
		public enum GroupMode { EveryTarget, AnyTarget  }
		public enum TriggerMode {  IsAttached, IsNotAttached }

		public override bool DoneExecuting()
		{
			int targets = placementGoalUsers.Length;

			if(_users == null)
			{
				_users = new PlacementGoalUser[targets];
				for(int i = 0; i < targets; i++)
				{
					_users[i] = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<PlacementGoalUser>(placementGoalUsers[i], false);
				}
			}

			return Resolved();
		}

		private bool Resolved()
		{
			int targets = _users.Length;
			bool attached = triggerMode == TriggerMode.IsAttached;
			switch(groupTarget)
			{
				case GroupMode.EveryTarget:

					for(int i = 0; i < targets; i++)
					{
						// A target that did not resolve fails this check, so a missing reference
						// keeps the condition waiting. With an empty list the loop never runs and
						// the result is true.
						if(_users[i] == null || (bool)_users[i].goalInUse != attached)
							return false;
					}
					return true;

				case GroupMode.AnyTarget:

					for(int i = 0; i < targets; i++)
					{
						// Unresolved targets are skipped here. With an empty list, or no match,
						// the result is false.
						if(_users[i] && (bool)_users[i].goalInUse == attached)
							return true;
					}
					return false;

				default: return false;
			}
		}

		public override string DebugTextInfo()
		{
			string debugText = "Wait for ";
			// The separator follows the group mode, so names are joined by " or " for AnyTarget
			// and by " and " otherwise.
			debugText += ListObjectNames(placementGoalUsers, groupTarget == GroupMode.AnyTarget ? " or " : " and ");
			switch(triggerMode)
			{
				case TriggerMode.IsAttached: debugText += " to be attached.";
					break;
				case TriggerMode.IsNotAttached: debugText += " to not be attached.";
					break;
			}
			
			return debugText;
		}
	}
}
