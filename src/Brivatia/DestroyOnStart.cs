/*
 * Destroys its own game object on Start through SomervilleUtils.EnsureLegalDestroy.
 */
using UnityEngine;
using Noble;

namespace brivatia {
	public class DestroyOnStart : MonoBehaviour {
		private void Start() {
			SomervilleUtils.EnsureLegalDestroy(this.gameObject, false);
		}
	}
}
