/*
 * Holds the sibling ShapeCuboid marking one sediment area, refetched on enable if it is still
 * null.
 */
using UnityEngine;

namespace Brivatia
{
	[RequireComponent(typeof(ShapeCuboid))]
	public class ProximitySediment : MonoBehaviour
	{
		[HideInInspector]
		public ShapeCuboid Area { get; set; }

		void Awake()
		{
			Area = GetComponent<ShapeCuboid>();
		}

		void OnEnable()
		{
			if (Area == null)
			{
				Area = GetComponent<ShapeCuboid>();
			}
		}
	}
}
