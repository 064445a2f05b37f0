using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Used to assign creatures a unique ID so it won't destroy the asset when returning to stasis
	/// </summary>
	public class AssetTagID : MonoBehaviour
	{
		/// <summary>
		/// Matches only the very same component instance, not one with equal data.
		/// </summary>
		public bool MatchesTag(AssetTagID other)
		{
			return other == this;
		}
	}
}
