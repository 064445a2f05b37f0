/*
 * Registers a circular target with the manager when enabled, hides it when completed, and
 * registers it again after respawnTime seconds; with the default infinite respawnTime it stays
 * hidden. In the editor, its scale is kept equal to the circle's diameter in local units.
 */
namespace brivatia
{
	using UnityEngine;

	public class MomentumCommunicationTarget : MonoBehaviour
	{
		[SerializeField] private MomentumCommunicationManager manager;
		public float respawnTime = float.PositiveInfinity;
		[Range(0f, 1f)] public float radius = .1f;
		public float holdTime;
		public int order;
		bool isComplete;

		float timeCount;

		void Update()
		{
			if (isComplete)
			{
				// timeCount only grows while the target is complete and is reset on respawn, so
				// each completion waits the full respawnTime.
				if (timeCount > respawnTime)
				{
					GetComponent<Renderer>().enabled = true;
					manager.AddPoint(this);
					isComplete = false;
					timeCount = 0f;
				}
				timeCount += Time.deltaTime;
			}
		}

		public void Complete()
		{
			GetComponent<Renderer>().enabled = false;
			isComplete = true;
		}

		void OnEnable() => manager.AddPoint(this);

		void OnDrawGizmos()
		{
			if (isActiveAndEnabled)
				DebugManager.DrawCircle(Vector3.forward, transform.position, radius * MomentumCommunicationCursor.localRadius, 16, Color.blue);
		}

		void OnValidate()
		{
			// Diameter in local units; for example, radius 0.1 gives 300 × 2 × 0.1 = 60.
			float holeRadius = MomentumCommunicationCursor.localRadius * 2 * radius;
			if (transform.localScale.x != holeRadius)
				transform.localScale = new Vector3(holeRadius, holeRadius, holeRadius);
		}
	}
}
