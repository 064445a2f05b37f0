/*
 * Compares two zones each frame: big crosses mark each zone's point closest to the other's centre,
 * small crosses repeat that projection once more, and any overlap is logged.
 */
using UnityEngine;

namespace brivatia {
	public class DebugOverlapShapes : MonoBehaviour {
		
		[SerializeField] private ZoneBase zoneA;
		[SerializeField] private ZoneBase zoneB;

		private void Update() {
			DebugManager.DrawCross(zoneA.GetClosestPoint(zoneB.transform.position), .1f, colour: Color.green);
			DebugManager.DrawCross(zoneB.GetClosestPoint(zoneA.transform.position), .1f, colour: Color.blue);


			// Projects the other zone's closest point back onto this zone, a second step towards
			// the pair of points where the zones come closest.
			DebugManager.DrawCross(zoneA.GetClosestPoint(zoneB.GetClosestPoint(zoneA.transform.position)), .02f, colour: Color.green);
			DebugManager.DrawCross(zoneB.GetClosestPoint(zoneA.GetClosestPoint(zoneB.transform.position)), .02f, colour: Color.blue);

			if (zoneA.Overlaps(zoneB)) {
				Debug.Log("OVERLAP");
			}
		}
	}
}
