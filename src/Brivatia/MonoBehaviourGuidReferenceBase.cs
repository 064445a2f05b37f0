using System;

namespace brivatia
{
	/// <summary>
	/// Base of the cross-scene GUID references whose target is a MonoBehaviour of the referenced
	/// object.
	/// </summary>
	[Serializable]
	public abstract class MonoBehaviourGuidReferenceBase : GuidReference
	{
	}
}
