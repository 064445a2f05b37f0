using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Brivatia
{
	/// <summary>
	/// For each position, the nearest point of a solid cuboid and the distance to it (0 inside). The
	/// cuboid is the unit cube centred on the origin of cuboidTransform, as in ShapeCuboid. Results
	/// are merged with what earlier jobs stored (see SpatialTestPoints).
	/// </summary>
	[BurstCompile]
	public struct CuboidSpatialTestPointsJob : IJobParallelFor
	{
		[ReadOnly]
		public NativeArray<float3> positions;

		public NativeArray<float3> closestPoints;

		public NativeArray<float> distancesToSurface;

		[ReadOnly]
		public float4x4 cuboidTransform;

		[ReadOnly]
		public float4x4 invCuboidTransform;

		public void Execute(int index)
		{
			float3 position = positions[index];

			// The cube's faces are at +-0.5 in local space, so clamping there gives the nearest point;
			// the axes stay at right angles under rotation and scale, so it is the nearest in world
			// space too.
			float3 localPosition = math.mul(invCuboidTransform, new float4(position, 1.0f)).xyz;
			float3 localClosest = math.clamp(localPosition, new float3(-0.5f), new float3(0.5f));
			float3 closestPoint = math.mul(cuboidTransform, new float4(localClosest, 1.0f)).xyz;

			SpatialTestPoints.StoreIfNearest(closestPoints, distancesToSurface, index, position, closestPoint);
		}
	}
}
