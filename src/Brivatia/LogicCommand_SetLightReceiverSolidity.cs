using UnityEngine;

namespace brivatia {
	public class LogicCommand_SetLightReceiverSolidity : LogicCommand_Action {
		public Object[] lightReceivers;
		public float solidity;

		/// <summary>
		/// Resolved on first run and cached (unresolved entries are retried on later runs), so
		/// later retargeting of lightReceivers is ignored.
		/// </summary>
		LightReceiver[] _lightReceivers;

		public override bool DoneExecuting() {
			base.DoneExecuting();

			var count = lightReceivers.Length;

			if(_lightReceivers == null) {
				_lightReceivers = new LightReceiver[count];
			}
			for(int i = 0; i < _lightReceivers.Length; i++) {
				if(_lightReceivers[i] == null) {
					_lightReceivers[i] = lightReceivers[i].ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<LightReceiver>();
				}
			}

			return Resolved();
		}

		/// <summary>
		/// Always completes the step after applying solidity to every resolved receiver.
		/// </summary>
		bool Resolved() {
			var count = _lightReceivers.Length;
			for(int i = 0; i < count; i++) {
				if(_lightReceivers[i] != null) {
					_lightReceivers[i].SetSolidityManually(solidity);
				}
			}

			return true;
		}
	}
}
