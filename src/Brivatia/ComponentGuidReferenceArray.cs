using System;

namespace brivatia
{
	/// <summary>
	/// A list of ComponentGuidReference, as one serialized field.
	/// </summary>
	[Serializable]
	public class ComponentGuidReferenceArray
	{
		public ComponentGuidReference[] items = new ComponentGuidReference[0];
	}
}
