using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Draws a mark on the PaintableSurface under each detected footstep.
	/// </summary>
	public class EntityComponentPaintableSurfaceEffect : EntityComponent
	{
		EntityComponentFootstepDetector m_entityComponentFootstepDetector;

		PaintableSurface paintableSurface;

		public override void OnOwnerInitialised(EntityBase _owner)
		{
			base.OnOwnerInitialised(_owner);

			m_entityComponentFootstepDetector = _owner.GetEntityComponent<EntityComponentFootstepDetector>();

			if (m_entityComponentFootstepDetector)
			{
				m_entityComponentFootstepDetector.footstepDetectedEvent += OnFootstepDetectedEvent;
			}
		}

		public override void OnOwnerDestroyed()
		{
			if (m_entityComponentFootstepDetector)
			{
				m_entityComponentFootstepDetector.footstepDetectedEvent -= OnFootstepDetectedEvent;
			}

			base.OnOwnerDestroyed();
		}

		void OnFootstepDetectedEvent(int footIndex, EntityComponentFootstepDetector.FootInfo footInfo)
		{
			// The cached surface alternates: a step that finds one stores it, and the next step
			// clears it whatever it lands on, so only every other footstep on the same surface
			// draws.
			if (paintableSurface == null && footInfo.groundCollider.TryGetComponent<PaintableSurface>(out var tryPaintableSurface))
				paintableSurface = tryPaintableSurface;
			else
				paintableSurface = null;

			paintableSurface?.DrawAtPoint(footInfo.impactPosition);
		}
	}
}
