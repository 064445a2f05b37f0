/*
 * Zone restriction backed by a required ShapeCuboid. In the editor it snaps itself onto the
 * detected floor each update when m_FloorRestrictedZone is set. In play mode it copies the
 * serialized side mask into Boundries every frame and hands itself to the player character once
 * per enable. It removes itself from the player again when destroyed.
 */
using UnityEngine;

namespace brivatia
{
	[RequireComponent(typeof(ShapeCuboid))]
	[ExecuteInEditMode]
	public class RestrictMovementToZone : MonoBehaviour
	{
		ShapeCuboid m_LocalShape = null;

		/// <summary>
		/// Defaults to all four sides restricting movement.
		/// </summary>
		public ShapeCuboid.CUBOID_BOUNDRY m_CuboidBoundries = ShapeCuboid.CUBOID_BOUNDRY.UPPER | ShapeCuboid.CUBOID_BOUNDRY.RIGHT | ShapeCuboid.CUBOID_BOUNDRY.LEFT | ShapeCuboid.CUBOID_BOUNDRY.LOWER;

		public bool m_BreakPlayerOffPath = false;

		Vector3 m_Centroid = Vector3.zero;

		public ShapeCuboid Shape
		{
			get; set;
		}

		public ShapeCuboid.CUBOID_BOUNDRY Boundries
		{
			get; set;
		}

		public Vector3 RestrictedBoundryDir
		{
			get; set;
		} = Vector3.zero;

		public float m_SlowPlayerDistance = 1.0f;
		public float m_StopPlayerDistance = 0.6f;

		public bool m_FloorRestrictedZone = true;
		Utils.DetectFloorData m_FloorData = new Utils.DetectFloorData(0f, 20f, -1);

        void Awake()
		{
			m_LocalShape = GetComponent<ShapeCuboid>();
			m_Centroid = m_LocalShape.transform.position;
			m_Centroid.y = 0.0f;

			Shape = m_LocalShape;
			Boundries = m_CuboidBoundries;
		}

		/// <summary>
		/// The cleared side reaches the Boundries property on the next play-mode Update.
		/// </summary>
		public void ClearBoundry(ShapeCuboid.CUBOID_BOUNDRY boundary)
		{
			// Masks the side out, so clearing a side that is already clear leaves it clear.
			m_CuboidBoundries &= ~boundary;
		}

        public void OnDestroy()
        {
			StateDrivenCharacterBase player = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
			if (player == null)
				return;
			
			player.RemoveZoneMovementRestriction(this);

		}

		/// <summary>
		/// Reset in OnEnable, so a zone that is disabled and re-enabled registers with the player
		/// again.
		/// </summary>
		bool m_Set = false;
        void Update()
		{
			if(!Application.isPlaying)
			{
				if(m_FloorRestrictedZone)
				{
                    float floorPosY = 0f;
                    Utils.DetectFloor(transform.position, out floorPosY, m_FloorData);
                    transform.position = new Vector3(transform.position.x, floorPosY, transform.position.z);
                }
				
			}
			else
			{
				Boundries = m_CuboidBoundries;

				StateDrivenCharacterBase player = AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase;
				// Without a player, registration waits for a later frame, since m_Set stays false.
				if (player == null)
					return;

				//Only setting the zone restriction in the active/valid zone once
				if (m_Set == false)
				{
					player.AddZoneMovementRestriction(this);
					m_Set = true;
				}
			}
			
        }

		public void OnEnable()
		{
			m_Set = false;
		}        
    }
}
