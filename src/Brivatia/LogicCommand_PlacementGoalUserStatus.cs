using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Condition that waits on attachment of placement goal users. The result depends only on
	/// goalInUse and groupTarget; triggerMode only changes the debug text.
	/// </summary>
	public class LogicCommand_PlacementGoalUserStatus : LogicCommand_Condition
	{
		public Object[] placementGoalUsers;
		public GroupMode groupTarget;
		public TriggerMode triggerMode;
		
		private PlacementGoalUser[] _users;
		
		public enum GroupMode { EveryTarget, AnyTarget  }
		public enum TriggerMode {  IsAttached, IsNotAttached }

		public override bool DoneExecuting()
		{
			int targets = placementGoalUsers.Length;

			// Targets resolve once, on the first poll, and are cached. Later edits to
			// placementGoalUsers are not picked up while this instance lives.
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
			switch(groupTarget)
			{
				case GroupMode.EveryTarget:

					for(int i = 0; i < targets; i++)
					{
						// An unresolved target blocks EveryTarget for good. With an empty array
						// the loop is skipped and the condition passes at once.
						if(_users[i] == null || !_users[i].goalInUse)
							return false;
					}
					return true;

				case GroupMode.AnyTarget:

					for(int i = 0; i < targets; i++)
					{
						// Unresolved targets are ignored here. With an empty array AnyTarget never
						// passes.
						if(_users[i] && _users[i].goalInUse)
							return true;
					}
					return false;

				default: return false;
			}
		}

		public override string DebugTextInfo()
		{
			string debugText = "Wait for ";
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
