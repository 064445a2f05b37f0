/*
 * Decides whether an interaction client can use an item, based on a simple shape chosen by the
 * item's activationCriteria, and draws that shape as a gizmo. GetDetails turns the enum into a
 * primitive and its sizes. GetNearestSurfacePoint measures from a vertical line through the client
 * to that shape. CanClientInteractWithItem then applies reach and facing tests to the gap, and
 * DrawGizmo reuses that test to colour the shape green or red.
 */
using UnityEngine;

namespace brivatia
{
	//------------------------------------------------------------------------------
	public class CharacterItemInteractionStyle : MonoBehaviour
	{
		/// <summary>
		/// Values after Cylinder_25x25 are numbered in declaration order, so inserting or
		/// reordering entries changes the numbers of everything after them.
		/// </summary>
		public enum eType
		{
			None___UsingOldStyle = 0,

			Cylinder_25x25 = 1,
			Cylinder_50x50,
			Cylinder_100x50,
			Cylinder_unused_0,
			Cylinder_unused_1,

			Cube_25,
			Cube_50,
			Cube_75,
			Cube_100,
			Cube_150,

			UseBoundingZone,
			IsExternallyGuidedToInteraction


		};

		/// <summary>
		/// Lowest allowed dot product between the direction to the item and the client's forward; 0
		/// accepts anything up to 90 degrees to either side.
		/// </summary>
		public const float minApproachDot = 0f;

		//------------------------------------------------------------------------------
		private enum ePrimitive
		{
			Cylinder,
			Cuboid,
			Zone
		};

		//------------------------------------------------------------------------------
		static bool GetDetails( CharacterItemInteractionBase item, out Vector3 centre, out Quaternion rotation, out float height,
			out float radius, out float radius2, out ePrimitive primitive )
		{
			// None, the unused cylinder entries and any unlisted value reach the final return
			// false, which means no shape and no gizmo.
			height = 0.0f;
			radius = 0.0f;
			radius2 = 0.0f;
			centre = item.InteractionCentre;
			rotation = item.InteractionRotation;
			primitive = ePrimitive.Cylinder;

			switch( item.activationCriteria ) {
				case eType.Cylinder_25x25: {
					radius = 0.25f;
					height = 0.25f;
					return true;
				}

				case eType.Cylinder_50x50: {
					radius = 0.5f;
					height = 0.5f;
					return true;
				}

				case eType.Cylinder_100x50: {
					radius = 0.5f;
					height = 1.0f;
					return true;
				}

				case eType.Cube_25: {
					// For cubes, radius, height and radius2 become the x, y and z sizes passed to
					// the cuboid helpers.
					height = radius = radius2 = 0.25f;
					primitive = ePrimitive.Cuboid;
					return true;
				}

				case eType.Cube_50: {
					height = radius = radius2 = 0.5f;
					primitive = ePrimitive.Cuboid;
					return true;
				}

				case eType.Cube_75: {
					height = radius = radius2 = 0.75f;
					primitive = ePrimitive.Cuboid;
					return true;
				}

				case eType.Cube_100: {
					height = radius = radius2 = 1.0f;
					primitive = ePrimitive.Cuboid;
					return true;
				}

				case eType.Cube_150: {
					height = radius = radius2 = 1.5f;
					primitive = ePrimitive.Cuboid;
					return true;
				}

				case eType.UseBoundingZone: {
					primitive = ePrimitive.Zone;
					return true;
				}

				case eType.IsExternallyGuidedToInteraction: {
					// Externally guided items use a small fixed cylinder.
					radius = 0.1f;
					height = 0.25f;
					return true;
				}
			}

			return false;
		}

		//------------------------------------------------------------------------------
		static bool GetNearestSurfacePoint( CharacterItemInteractionBase item, EntityComponentInteractionController client,
			out Vector3 nearest_surface_point, out Vector3 nearest_client_point )
		{
			nearest_surface_point = item.InteractionCentre;

			// The client point is the point nearest the item centre on a vertical segment from the
			// owner's position up to shoulder height.
			nearest_client_point = MathUtils.ClosestPointOnLine( client.OwnerPositionTracker.position,
				client.OwnerPositionTracker.position + client.ShoulderHeight * Vector3.up, nearest_surface_point );

			if( GetDetails( item, out var centre, out var rotation, out var height, out var radius, out var radius2, out var primitive ) ) {
				switch( primitive ) {
					case ePrimitive.Cylinder: {
						nearest_surface_point = MathUtils.GetClosestPointOnSurfaceCylinder( nearest_client_point,
							item.InteractionCentre, item.InteractionRotation * Vector3.up, height, radius );
						break;
					}

					case ePrimitive.Cuboid: {
						nearest_surface_point = MathUtils.GetClosestPointOnSurfaceCuboid( nearest_client_point,
							item.InteractionCentre, new Vector3( radius, height, radius2 ), item.InteractionRotation );
						break;
					}

					case ePrimitive.Zone: {
						// Without a bounding zone, the item centre is used as the surface point.
						nearest_surface_point = item.boundingZone
							? item.boundingZone.GetClosestPoint( nearest_client_point )
							: item.InteractionCentre;
						break;
					}
				}

				return true;
			}

			return false;
		}

		//------------------------------------------------------------------------------
		public static bool CanClientInteractWithItem( CharacterItemInteractionBase item, bool in2dMode,
			EntityComponentInteractionController client, bool drawDebugInEditor = false )
		{
			// An auto-locomotion that reports the client already at the interaction location
			// passes with no further checks.
			if( client && client.ActiveAutoLoco && client.ActiveAutoLoco.AreWeWithinInteractionLocation( item ) ) {
				return true;
			}

			if( client && GetNearestSurfacePoint( item, client, out var nearest_surface_point, out var nearest_client_point ) ) {
				var offset = nearest_surface_point - nearest_client_point;

				// If the client is very close the the point, we skip the dot product check - it's the wrong side
				bool is_very_near_pivot = offset.sqrMagnitude < 0.1f * 0.1f;

				float dist_sq = offset.sqrMagnitude;
				float activation_dist = client.HorizontalReach;
				// Compares squared values to avoid a square root; a HorizontalReach of 0.8 accepts
				// gaps whose squared length is below 0.64.
				if( dist_sq >= activation_dist * activation_dist ) {
					return false;
				}

				// Within 0.1 units the gap's direction is unreliable, so the facing checks are
				// skipped.
				if( !is_very_near_pivot ) {
					bool is_2d = item.ignoreFacingTargetWhenIn2D && in2dMode;

					// In 2D mode, items with ignoreFacingTargetWhenIn2D skip this facing test.
					if( !is_2d && Vector3.Dot( offset.normalized, client.OwnerPositionTracker.forward ) < minApproachDot ) {
						return false;
					}

					if( item.approachItemFromFront ) {
						// Theta is the angle - to my positive z - of the offset so our item's forward angle should bisect it
						float theta = Vector3.SignedAngle( Vector3.forward, -offset, Vector3.up );

						// theta gives the direction from the surface back to the client, so it is
						// compared with the approach angle plus 180. For example, with an approach
						// angle of 0 and activationFacingRange of 45, theta 150 passes (30 degrees
						// off) and theta 100 fails (80 degrees off).
						float angle_of_approach = item.CentralAngleOfApproach + 180.0f;
						if( Mathf.Abs( Mathf.DeltaAngle( angle_of_approach, theta ) ) > item.activationFacingRange ) {
							return false;
						}
					}
				}
			}
			else {
				return false;
			}

			return true;
		}

		//------------------------------------------------------------------------------
		public static void DrawGizmo( bool isSelected, CharacterItemInteractionBase item, EntityBase client )
		{
			if( item &&
				GetDetails( item, out var centre, out var rotation, out var height, out var radius, out var radius2, out var primitive ) ) {
				// Green when the client could interact now; red when it could not or when there is
				// no client.
				Color colour = client && CanClientInteractWithItem( item, client.IsIn2dMode(), client.cached_EntityComponentInteractionController, true )
					? Color.green
					: Color.red;

				// Zone primitives draw no shape here.
				switch( primitive ) {
					case ePrimitive.Cylinder: {
						DebugManager.DrawCircle( rotation * Vector3.up, centre, radius, 10, colour, height, true, false );
						break;
					}

					case ePrimitive.Cuboid: {
						DebugManager.DrawWireFrameCubeboid( centre, rotation, new Vector3( radius, height, radius2 ), colour, false );
						break;
					}
				}

				if( item.approachItemFromFront ) {
					float fov = item.activationFacingRange;
					float offset_angle = item.CalcActivationFacingOffset();

					float curr_angle = item.CentralAngleOfApproachEditor( offset_angle );

					var pos = item.InteractionCentre;
					// The arc spans fov degrees either side of the approach direction, drawn at
					// the primitive's radius and slightly above its height.
					DebugManager.DrawArc( Vector3.up, pos, radius * 1f, 16, Color.yellow,
						curr_angle + 180f - fov, fov * 2f, height * 1.1f, true, false );
				}
			}
		}
	}
}
