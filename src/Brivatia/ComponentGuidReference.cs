using System;
using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// A cross-scene GUID reference read through one component of the referenced object. The object
	/// may live in a scene that is not loaded yet: gameObject is null until it is, and OnGuidAdded
	/// tells when it arrives.
	/// </summary>
	[Serializable]
	public class ComponentGuidReference : GuidReference
	{
		/// <summary>
		/// The T on the referenced object; default (null) while the object is not loaded or has no T.
		/// </summary>
		public T GetComponent<T>()
		{
			GameObject target = gameObject;
			return target ? target.GetComponent<T>() : default(T);
		}
	}
}
