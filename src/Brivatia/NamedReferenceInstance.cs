using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Registers its GameObject as the live object of namedReference while enabled. The reference may
	/// be set just after AddComponent: if it was missing when the component was enabled, Start
	/// registers it.
	/// </summary>
	public class NamedReferenceInstance : MonoBehaviour
	{
		public NamedReference namedReference;

		[Tooltip("Stay findable while this object is disabled; it leaves only when destroyed")]
		public bool keepRegisteredWhenDisabled = true;

		/// <summary>
		/// The reference this object is registered under, kept so a later change of namedReference
		/// still unregisters the right one.
		/// </summary>
		private NamedReference registeredReference;

		void OnEnable()
		{
			Register();
		}

		void Start()
		{
			Register();
		}

		void OnDisable()
		{
			if (!keepRegisteredWhenDisabled)
			{
				Unregister();
			}
		}

		void OnDestroy()
		{
			Unregister();
		}

		void Register()
		{
			if (registeredReference == namedReference)
			{
				return;
			}

			Unregister();
			if (namedReference)
			{
				NamedReferenceManager.Register(namedReference, gameObject);
				registeredReference = namedReference;
			}
		}

		void Unregister()
		{
			if (registeredReference)
			{
				NamedReferenceManager.Unregister(registeredReference, gameObject);
				registeredReference = null;
			}
		}
	}
}
