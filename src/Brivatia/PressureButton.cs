/*
 * Presses a button while a strong enough downward force arrives from some source. Each press moves
 * the pivot toward its pressed offset, swaps the material and sends 1 to a receiver. Only the last
 * source that pressed can release the button, which snaps it back and sends 0. In the debug mode
 * the button presses itself whenever two zones overlap.
 */
using UnityEngine;

namespace brivatia
{
    public class PressureButton : MonoBehaviour
    {
		[SerializeField]
		BaseReceiver receiver;
		[SerializeField]
		private float resistance = 0.5f;

		[Header("Visuals")]
		[SerializeField]
		Transform pivot;
		[SerializeField]
		Renderer rend;
		[SerializeField]
		Material matOff;
		[SerializeField]
		Material matOn;
		[SerializeField]
		Vector3 movement = new Vector3(0, -0.2f, 0);
		[SerializeField]
		float pressSpeed = 1.0f;

		Vector3 startPos;
		GameObject pressureSource;

		[Header("Debug")]
		[SerializeField]
		bool useFakeVersion;
		[SerializeField, ConditionalHide("useFakeVersion")]
		ZoneBase zone;
		[SerializeField, ConditionalHide("useFakeVersion")]
		ZoneBase targetObjectZone;

		void Start()
		{
			// Captures the rest position that the pressed offset and release are measured from.
			startPos = pivot.localPosition;
        }

		void Update()
		{
			if (useFakeVersion)
			{
				if (zone.Overlaps(targetObjectZone))
					TryPressing(-transform.up, targetObjectZone.gameObject);
				else
					StopPressing(targetObjectZone.gameObject);
            }
        }

		public void TryPressing(Vector3 force, GameObject source)
		{
			// The force must exceed the resistance in magnitude and point mostly along the
			// button's down axis. For example, a force of (0,-1,0) on an upright button gives a
			// squared size of 1, above 0.25, and a dot of 1, above 0.5, so it presses.
			if (force.sqrMagnitude > resistance * resistance && Vector3.Dot(force, -transform.up) > 0.5f)
			{
				pressureSource = source;
                // The pivot moves one step per call, so the press animates only while TryPressing
                // keeps being called.
                pivot.localPosition = Vector3.MoveTowards(pivot.localPosition, startPos + movement, pressSpeed * Time.deltaTime);
                rend.material = matOn;
                receiver.SetValue(1);
            }
			
		}
		public void StopPressing(GameObject source)
		{
			// A release from any other object is ignored, so a second object leaving does not lift
			// the button.
			if (pressureSource == source)
			{
				pivot.localPosition = startPos;
				rend.material = matOff;
				receiver.SetValue(0);
            }
		}
	}
}
