/*
 * Action that cancels the commands of the referenced ZoneBasedLinearGameplayLogic and completes
 * immediately; its debug text names that system.
 */
using UnityEngine;

namespace brivatia
{
	public class LogicCommand_CancelLogic : LogicCommand_Action
	{
		public ZoneBasedLinearGameplayLogic m_ZoneBaedLinearLogicSystem;
		public override bool DoneExecuting()
		{
			m_ZoneBaedLinearLogicSystem.CancelCommands();
			return true;
		}

		public override string DebugTextInfo()
		{
			return "Cancelling: " + m_ZoneBaedLinearLogicSystem.name;
		}
	}
}
