using UnityEngine;

namespace brivatia
{
	public class PolyPedManager : MonoBehaviour
	{
		public Terrain terrainForGroundHeight;
		public bool onlyUseTerrainWithinArea = false;
		public Rect validTerrainArea;
		// we need this so we can do a terrain height lookup if one is set
		// we dont allow you to change this once you have initialised
		public bool DetectGroundHeight(	Vector3 position, 
										float searchDepth, 
										LayerMask mask, 
										out Vector3 groundPoint)
		{
			// Terrain height is used when a terrain is set and, if limited, the point lies within
			// the area. Rect Y is compared against world Z.
			if (terrainForGroundHeight)
			{
				bool useIt = false;
				if (onlyUseTerrainWithinArea)
				{
					if(position.x >= validTerrainArea.xMin && 
						position.x <= validTerrainArea.xMax &&
						position.z >= validTerrainArea.yMin &&
						position.z <= validTerrainArea.yMax)
					{
						useIt = true;
					}
				}
				else
				{
					useIt = true;
				}

				if (useIt)
				{
					// SampleHeight is relative to the terrain, so the terrain's Y position is
					// added.
					float height = terrainForGroundHeight.SampleHeight(position) + terrainForGroundHeight.transform.position.y;
					groundPoint = new Vector3(position.x, height, position.z);
					return true;
				}
			}

			return Utils.DetectGroundHeightRayCast(position, searchDepth, mask, out groundPoint);
		}

	}
}
