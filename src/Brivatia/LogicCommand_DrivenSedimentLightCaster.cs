/*
 * Resets a sediment light caster in one poll. With no caster assigned, it finishes without doing
 * anything.
 */
using UnityEngine;

namespace brivatia {
	public class LogicCommand_DrivenSedimentLightCaster : LogicCommand_Action {
		public enum eAction {
			ResetLightCaster
		};

		public DriveSedimentLightCaster driveSedimentLightCaster;
		public eAction action;

		public override bool DoneExecuting() {
			if (!driveSedimentLightCaster) {
				return true;
			}

			switch (action) {
				case eAction.ResetLightCaster: {
					driveSedimentLightCaster.ResetLightCaster();
					break;
				}
			}

			return true;
		}

		public override string DebugTextInfo() {
			string text = "Reset sediment light caster";
			// Falls back to generic text when no caster is assigned.
			if (driveSedimentLightCaster) {
				text = "Reset " + driveSedimentLightCaster.name;
			}

			return text;
		}
	}
}
