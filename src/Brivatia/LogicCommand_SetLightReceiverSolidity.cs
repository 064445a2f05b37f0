using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetLightReceiverSolidity : LogicCommand_Action {
		public Object[] lightReceivers;
		public float solidity;

		/// <summary>
		/// Resolved once on first run and cached, so later retargeting of lightReceivers is
		/// ignored.
		/// </summary>
		LightReceiver[] _lightReceivers;

		public override bool DoneExecuting() {
			base.DoneExecuting();

			var count = lightReceivers.Length;

			if(_lightReceivers == null) {
				_lightReceivers = new LightReceiver[count];
				for(int i = 0; i < count; i++) {
					_lightReceivers[i] = lightReceivers[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<LightReceiver>();
				}
			}

			return Resolved();
		}

		/// <summary>
		/// Always completes the step after applying solidity to every cached receiver.
		/// </summary>
		bool Resolved() {
			var count = _lightReceivers.Length;
			for(int i = 0; i < count; i++) {
				_lightReceivers[i].SetSolidityManually(solidity);
			}

			return true;
		}
	}
}
