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
		/// At or below 0 shows startMaterial, at or above 1 shows endMaterial, otherwise a shared
		/// lerped copy.
		/// </summary>
		protected override void UpdateVisuals(bool forced = false)
		{
			float anim = AnimationValue;

			// Exit out early if we are not animating.

			// Lower values become startMaterial.
			if (anim <= 0f)
			{
				visuals.SetMaterials(startMaterial);
				return;
			}

			if (anim >= 1f)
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

			// Lerp factor is the animation value, already normalised to 0..1.
			lerpedMaterial.Lerp(startMaterial, endMaterial, anim);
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
