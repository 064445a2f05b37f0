using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Base for objects that list themselves with a manager (usually a RegisteredObjectManagerSingleton)
	/// so the manager can answer queries over all of them. The object steps itself: Unity's messages are
	/// turned into the On* hooks below, so subclasses override those instead of declaring Update.
	/// A subclass that declares its own OnDisable or OnDestroy hides the one here, and then Disable or
	/// OnDestroyed is not called for it.
	/// </summary>
	public abstract class RegisteredObject : MonoBehaviour
	{
		/// <summary>
		/// True while DoRegister(true) has succeeded and no unregister has run since. While false,
		/// every Update tries to register again, so an object enabled before its manager exists still
		/// joins once the manager is there.
		/// </summary>
		protected bool isRegistered;

		/// <summary>
		/// Protected so that a subclass replaying the lifecycle by hand (in edit mode) can call it.
		/// </summary>
		protected void Awake()
		{
			OnAwake();
		}

		public virtual void OnAwake()
		{
		}

		/// <summary>
		/// Registration is tried here rather than in OnEnable or Start, which many subclasses declare
		/// themselves; by the first Update every object of the scene has had its Awake, managers
		/// included.
		/// </summary>
		void Update()
		{
			if (!isRegistered)
			{
				isRegistered = DoRegister(true);
			}

			OnUpdate(Time.deltaTime);
		}

		void FixedUpdate()
		{
			OnFixed(Time.fixedDeltaTime);
		}

		void OnDisable()
		{
			Disable();
		}

		void OnDestroy()
		{
			OnDestroyed();
		}

		/// <summary>
		/// Call to register or de-register as required. The base has no manager to join and reports
		/// success, so objects that only want the On* hooks need not override it.
		/// </summary>
		/// <param name="register">True to join the manager, false to leave it.</param>
		/// <returns>True if the manager took the request.</returns>
		public virtual bool DoRegister(bool register)
		{
			return true;
		}

		/// <summary>
		/// Called once a frame with the scaled frame time, so it is 0 while the game is paused.
		/// </summary>
		public virtual void OnUpdate(float elapsed)
		{
		}

		/// <summary>
		/// Called on each physics step with the fixed time step.
		/// </summary>
		public virtual void OnFixed(float elapsed)
		{
		}

		/// <summary>
		/// Called when the object is disabled or deactivated; it leaves its manager, and Update
		/// registers it again once it is enabled.
		/// </summary>
		protected virtual void Disable()
		{
			Unregister();
		}

		/// <summary>
		/// Called when the object is destroyed; it leaves its manager.
		/// </summary>
		protected virtual void OnDestroyed()
		{
			Unregister();
		}

		void Unregister()
		{
			if (isRegistered)
			{
				DoRegister(false);
				isRegistered = false;
			}
		}
	}
}
