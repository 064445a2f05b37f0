using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Brivatia
{
	/// <summary>
	/// For each position, the nearest point of a solid polygon prism and the distance to it (0
	/// inside). As in ShapePolygon, the polygon's points are (x, z) in the local space of
	/// polygonTransform and the prism rises from local y 0 to height. Results are merged with what
	/// earlier jobs stored (see SpatialTestPoints).
	/// </summary>
	[BurstCompile]
	public struct PolygonSpatialTestPointsJob : IJobParallelFor
	{
		[ReadOnly]
		public NativeArray<float3> positions;

		public NativeArray<float3> closestPoints;

		public NativeArray<float> distancesToSurface;

		[ReadOnly]
		public float4x4 polygonTransform;

		[ReadOnly]
		public float4x4 invPolygonTransform;

		[ReadOnly]
		public float height;

		[ReadOnly]
		public NativeArray<float2> polygonPoints;

		public void Execute(int index)
		{
			int count = polygonPoints.Length;
			if (count == 0)
			{
				return;
			}

			float3 position = positions[index];
			float3 localPosition = math.mul(invPolygonTransform, new float4(position, 1.0f)).xyz;
			float2 point = new float2(localPosition.x, localPosition.z);
			float y = math.clamp(localPosition.y, 0.0f, height);

			// Inside the outline only the height is clamped; outside, the nearest point lies on the
			// outline's wall, at the clamped height.
			float2 nearest = IsInsideOutline(point, count) ? point : NearestPointOnOutline(point, count);
			float3 localClosest = new float3(nearest.x, y, nearest.y);
			float3 closestPoint = math.mul(polygonTransform, new float4(localClosest, 1.0f)).xyz;

			SpatialTestPoints.StoreIfNearest(closestPoints, distancesToSurface, index, position, closestPoint);
		}

		/// <summary>
		/// Even-odd rule: a ray from the point along +x crosses the outline an odd number of times
		/// when the point is inside.
		/// </summary>
		bool IsInsideOutline(float2 point, int count)
		{
			bool inside = false;
			for (int i = 0, j = count - 1; i < count; j = i++)
			{
				float2 a = polygonPoints[i];
				float2 b = polygonPoints[j];
				if ((a.y > point.y) != (b.y > point.y))
				{
					float crossingX = a.x + (point.y - a.y) * (b.x - a.x) / (b.y - a.y);
					if (point.x < crossingX)
					{
						inside = !inside;
					}
				}
			}

			return inside;
		}

		float2 NearestPointOnOutline(float2 point, int count)
		{
			float2 nearest = polygonPoints[0];
			float nearestDistanceSq = float.MaxValue;
			for (int i = 0; i < count; i++)
			{
				float2 a = polygonPoints[i];
				float2 b = polygonPoints[(i + 1) % count];
				float2 edge = b - a;
				float2 toPoint = point - a;
				float edgeLengthSq = edge.x * edge.x + edge.y * edge.y;
				float t = edgeLengthSq > 0.0f ? math.clamp((toPoint.x * edge.x + toPoint.y * edge.y) / edgeLengthSq, 0.0f, 1.0f) : 0.0f;
				float2 onEdge = a + edge * t;
				float2 offset = point - onEdge;
				float distanceSq = offset.x * offset.x + offset.y * offset.y;
				if (distanceSq < nearestDistanceSq)
				{
					nearestDistanceSq = distanceSq;
					nearest = onEdge;
				}
			}

			return nearest;
		}
	}
}
