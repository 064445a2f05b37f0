using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// The live objects of each NamedReference, filled by NamedReferenceInstance. Several objects may
	/// carry the same reference; the one registered first is found while it lives.
	/// </summary>
	public static class NamedReferenceManager
	{
		static readonly Dictionary<NamedReference, List<GameObject>> instances = new Dictionary<NamedReference, List<GameObject>>();

		/// <summary>
		/// The object registered under the reference, or null when none is (or for a null reference).
		/// </summary>
		public static GameObject Find(NamedReference reference)
		{
			List<GameObject> objects;
			if (reference == null || !instances.TryGetValue(reference, out objects))
			{
				return null;
			}

			// Objects destroyed without unregistering compare as null and are dropped here.
			objects.RemoveAll(o => o == null);
			return objects.Count > 0 ? objects[0] : null;
		}

		public static void Register(NamedReference reference, GameObject instance)
		{
			List<GameObject> objects;
			if (!instances.TryGetValue(reference, out objects))
			{
				objects = new List<GameObject>();
				instances.Add(reference, objects);
			}

			if (!objects.Contains(instance))
			{
				objects.Add(instance);
			}
		}

		public static void Unregister(NamedReference reference, GameObject instance)
		{
			List<GameObject> objects;
			if (instances.TryGetValue(reference, out objects))
			{
				objects.Remove(instance);
				if (objects.Count == 0)
				{
					instances.Remove(reference);
				}
			}
		}
	}
}
