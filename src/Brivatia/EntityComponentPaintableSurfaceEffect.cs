/*
 * Draws on the ground wherever this entity's feet land. OnOwnerInitialised subscribes to the
 * footstep detector, and each footstep draws at the impact point on the PaintableSurface of the
 * ground collider, if it has one. OnOwnerDestroyed unsubscribes.
 */
using UnityEngine;

namespace brivatia
{
	public class EntityComponentPaintableSurfaceEffect : EntityComponent
	{
		EntityComponentFootstepDetector m_entityComponentFootstepDetector;

		/// <summary>
		/// Holds the surface found by the latest footstep, or null when that step landed on none.
		/// </summary>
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
			// The surface under each step is looked up afresh, so every footstep that lands on
			// a paintable surface draws.
			if (footInfo.groundCollider.TryGetComponent<PaintableSurface>(out var tryPaintableSurface))
				paintableSurface = tryPaintableSurface;
			else
				paintableSurface = null;

			paintableSurface?.DrawAtPoint(footInfo.impactPosition);
		}
	}
}
