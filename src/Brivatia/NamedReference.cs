using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// An asset that names one object of the world, so scenes and prefabs can point at it without a
	/// direct link. The object takes the name by carrying a NamedReferenceInstance that points at this
	/// asset; NamedReferenceManager keeps the live ones.
	/// </summary>
	[CreateAssetMenu(menuName = "Brivatia/NamedReference")]
	public class NamedReference : ScriptableObject
	{
		/// <summary>
		/// The object registered under this reference, or null, whatever its active state: callers
		/// pass false to find an object they are about to enable, or their own error flag.
		/// </summary>
		public GameObject GetInstanceObject(bool includeInactive = true)
		{
			return NamedReferenceManager.Find(this);
		}

		/// <summary>
		/// The T on the object registered under this reference; default (null) when nothing is
		/// registered or the object has no T.
		/// </summary>
		public T GetComponentOnInstance<T>(bool includeInactive = true)
		{
			GameObject instance = GetInstanceObject(includeInactive);
			return instance ? instance.GetComponent<T>() : default(T);
		}
	}
}
