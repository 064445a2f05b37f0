/*
 * Turns eye twitch on or off on an APC's AI brain. The APC is found through a reference, link or
 * tag resolved on each call.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_SetAPCOptions : LogicCommand_Action
	{
		public enum eCommand
		{
			None,
			EnableEyeTwitch,
			DisableEyeTwitch
		}

		public Object apc;
		public eCommand command;
		
		public override bool DoneExecuting()
		{

			// Resolved again on every call, with no caching.
			EntityBase entity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityBase>(apc, false);

			// If the entity or its brain cannot be found, the command returns false and keeps
			// waiting.
			if(!entity)	return false;

			EntityComponentAIAPCBrain apcBrain = entity.GetEntityComponent<EntityComponentAIAPCBrain>();

			if(!apcBrain) return false;

			// With None, nothing is changed but the command still completes.
			switch (command)
			{
				case eCommand.EnableEyeTwitch:

					apcBrain.eyeTwitchEnabled = true;

					break;

				case eCommand.DisableEyeTwitch:
					
					apcBrain.eyeTwitchEnabled = false;

					break;
			}

			return true;
		}
		
		public override string DebugTextInfo()
		{
			if(!apc) return "<color=red>FIELDS CAN'T BE EMPTY</color>";

			return $"<color=yellow>{apc.name}</color> <color=yellow>{command.ToString()}</color>";
		}
	}
}
