using Unity.Collections;
using Unity.Mathematics;

namespace Brivatia
{
	/// <summary>
	/// Shared by the spatial test jobs. The jobs of one zone run one after another on the same arrays,
	/// one job per shape, and each keeps the nearer of its own result and the point already stored.
	/// A stored point lies on one of the zone's shapes (found by an earlier job this frame, or last
	/// frame's nearest), so it can never beat the exact distance to its own shape: after all the jobs
	/// each slot holds the nearest point of the whole zone and the distance to it. A distance of
	/// float.MaxValue marks a slot with no point stored yet.
	/// </summary>
	public static class SpatialTestPoints
	{
		public static void StoreIfNearest(NativeArray<float3> closestPoints, NativeArray<float> distancesToSurface, int index, float3 position, float3 closestPoint)
		{
			float distance = math.distance(position, closestPoint);
			if (distancesToSurface[index] != float.MaxValue)
			{
				float storedDistance = math.distance(position, closestPoints[index]);
				if (storedDistance < distance)
				{
					distancesToSurface[index] = storedDistance;
					return;
				}
			}

			closestPoints[index] = closestPoint;
			distancesToSurface[index] = distance;
		}
	}
}
