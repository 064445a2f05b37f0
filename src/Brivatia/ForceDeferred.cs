/*
 * Waits until the game and main player are ready, switches the in-game camera to deferred shading,
 * then removes this component.
 */
using UnityEngine;

namespace brivatia {
	public class ForceDeferred : MonoBehaviour {
		void Update() {
			if (AppManagerSomerville.IsGameAndMainPlayerReady) {
				AppManagerSomerville.singleton.inGameCamera.renderingPath = RenderingPath.DeferredShading;
				SomervilleUtils.EnsureLegalDestroy(this, false);
			}
		}
	}
}
