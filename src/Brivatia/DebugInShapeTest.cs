/*
 * Every frame tints the renderer by whether this position is inside the zone, and draws a yellow
 * star, facing the main camera's direction, at the zone point closest to it.
 */
using UnityEngine;

namespace brivatia {
	public class DebugInShapeTest : MonoBehaviour {
		[SerializeField] private ZoneBase zone;
		[SerializeField] private Renderer rend;
		[SerializeField] private Material matOut;
		[SerializeField] private Material matIn;

		void Update() {
			rend.material = zone.IsInside(transform.position) ? matIn : matOut;

			DebugManager.DrawStar(Camera.main.transform.forward, zone.GetClosestPoint(transform.position), radius: .5f, innerRadius: .5f, segments: 5, Color.yellow);
		}
	}
}
