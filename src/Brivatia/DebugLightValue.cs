/*
 * Registers its collider with ChargeLightManager while enabled and unregisters it when disabled;
 * each frame it copies the collider's light value into a serialized field for inspection.
 */
using UnityEngine;

namespace brivatia {
	public class DebugLightValue : MonoBehaviour {
		[SerializeField] private Collider myCollider;

		[SerializeField] private ChargeLightValue value;

		void Update() {
			value = ChargeLightManager.GetLightValue(myCollider);
		}

		private void OnEnable() {
			ChargeLightManager.Register(myCollider);
		}

		private void OnDisable() {
			ChargeLightManager.Register(myCollider, false);
		}
	}
}
