/*
 * Every frame copies another light's colour onto this object's Light, and its intensity and range
 * scaled by modifier, so a modifier of 2 doubles both.
 */
using UnityEngine;

namespace brivatia {
	public class CopyLightProperties : MonoBehaviour {
		public float modifier = 1f;

		[SerializeField] private Light lightToCopy;
		private Light myLight;

		void Start() {
			myLight = this.GetComponent<Light>();
		}

		void Update() {
			myLight.intensity = lightToCopy.intensity * modifier;
			myLight.range = lightToCopy.range * modifier;
			myLight.color = lightToCopy.color;
		}
	}
}
