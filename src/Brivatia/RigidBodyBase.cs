/*
 * Exposes a Rigidbody to RigidBodyManager so that manager-wide forces reach it. Start picks the
 * body, Update registers once the game is ready, and OnDisable unregisters.
 */
using UnityEngine;
using brivatia;

namespace brivatia
{
	public class RigidBodyBase : MonoBehaviour
	{
		public Rigidbody explicitRigidBody;
		Rigidbody rigidBody;
		bool isRegistered;

		private void Start()
		{
			if(explicitRigidBody)
			{
				rigidBody = explicitRigidBody;
			}
			else
			{
				rigidBody = GetComponent<Rigidbody>();
			}

			// With no Rigidbody the component disables itself, which also runs OnDisable and
			// unregisters.
			if(rigidBody == null)
			{
				enabled = false;
			}
		}

		void Update()
		{
			// Registration waits for IsGameReady. Because OnDisable clears isRegistered,
			// re-enabling registers again on the next ready frame.
			if(!isRegistered && AppManagerSomerville.IsGameReady)
			{
				Register(true);
			}
		}

		private void OnEnable()
		{
			OnEnabled();
		}

		private void OnDisable()
		{
			Register(false);
		}

		protected virtual void Register(bool register)
		{
			isRegistered = register;
			RigidBodyManager.Register(this, register);
		}

		public virtual void OnEnabled()
		{
		}

		public virtual void AddExplosionForce(float explosionForce, Vector3 position, float explosionRadius)
		{
			if(rigidBody)
			{
				rigidBody.AddExplosionForce(explosionForce, position, explosionRadius, 0, ForceMode.Force);
			}
		}

		public void AddDirectionalForce(float explosionForce, Vector3 position, Vector3 forward, float range)
		{
			if(rigidBody)
			{
				Vector3 force = forward * explosionForce;
				rigidBody.AddForceAtPosition(force, position, ForceMode.Force);
			}
		}
	}
}
