using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Animates a bunch of materials
	/// </summary>
	public class AnimationDriverMaterial : AnimationDriverBase
	{
		[Header("Renderer")]
		public MaterialMask visuals;

		[Space]
		public Material startMaterial;

		//if contains materials, it should correlate
		public Material endMaterial;

		public Material lerpedMaterial
		{
			get;
			private set;
		}

		/// <summary>
		/// Below the range min shows startMaterial, above max shows endMaterial, otherwise a shared
		/// lerped copy.
		/// </summary>
		protected override void UpdateVisuals(bool forced = false)
		{
			float anim = AnimationValue;

			// Exit out early if we are not animating.

			// Lower values become startMaterial.
			if (anim <= _inputRange.min)
			{
				visuals.SetMaterials(startMaterial);
				return;
			}

			if (anim >= _inputRange.max)
			{
				visuals.SetMaterials(endMaterial);
				return;
			}

			//Make lerped material - which we will lerp between start and end
			if (!(lerpedMaterial))
			{
				lerpedMaterial = new Material(startMaterial);
				lerpedMaterial.name = $"lerpedMaterial_{name}";
			}

			// Lerp factor is the value's position inside the input range, e.g. 0.5 for 5 in 0..10.
			lerpedMaterial.Lerp(startMaterial, endMaterial, _inputRange.InverseLerp(anim));
			visuals.SetMaterials(lerpedMaterial);
		}

		void OnValidate()
		{
			// If the renderer is null we attempt to recover it.
			if (visuals.renderer == null)
			{
				visuals.renderer = GetComponent<Renderer>();
			}
		}
	}
}
