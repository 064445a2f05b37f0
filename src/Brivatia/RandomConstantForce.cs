using UnityEngine;

namespace Brivatia
{
	/// <summary>
	/// Pushes the body every physics step with a force picked independently per axis between minForce and
	/// maxForce.
	/// </summary>
	[RequireComponent(typeof(Rigidbody))]
	public class RandomConstantForce : MonoBehaviour
	{
		public Vector3 minForce;
		public Vector3 maxForce;

		private Rigidbody m_rigidbody;

		void OnEnable()
		{
			m_rigidbody = GetComponent<Rigidbody>();
		}

		/// <summary>
		/// Applied in FixedUpdate, so the total push does not depend on frame rate.
		/// </summary>
		void FixedUpdate()
		{
			m_rigidbody.AddForce(new Vector3(Random.Range(minForce.x, maxForce.x), Random.Range(minForce.y, maxForce.y), Random.Range(minForce.z, maxForce.z)));
		}
	}
}
