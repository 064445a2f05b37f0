/*
 * Editor helper that sets the shared material of every renderer under this object to the light,
 * grey or dark material picked by currentLightLevel, each time inspector values change.
 */
using UnityEngine;

namespace brivatia {
	public class DebugGrayMaterials : MonoBehaviour {
		enum LightLevel {
			Light,
			Grey,
			Dark
		}
		[SerializeField] private Material lightMat;
		[SerializeField] private Material greyMat;
		[SerializeField] private Material darkMat;

		[SerializeField] private LightLevel currentLightLevel;

		void OnValidate() {
			var renderers = this.GetComponentsInChildren<Renderer>();
			var l = renderers.Length;
			for (int i = 0; i < l; i++) {
				var r = renderers[i];

				switch (currentLightLevel) {
					case LightLevel.Light:
						// sharedMaterial assigns the material asset itself instead of giving each
						// renderer its own material instance.
						r.sharedMaterial = lightMat;
						break;

					case LightLevel.Grey:
						r.sharedMaterial = greyMat;
						break;

					case LightLevel.Dark:
						r.sharedMaterial = darkMat;
						break;
				}
			}
		}
	}
}
