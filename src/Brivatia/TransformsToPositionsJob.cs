using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine.Jobs;

namespace Brivatia
{
	/// <summary>
	/// Copies the world position of each transform of a TransformAccessArray into positions, at the
	/// same index.
	/// </summary>
	[BurstCompile]
	public struct TransformsToPositionsJob : IJobParallelForTransform
	{
		[WriteOnly]
		public NativeArray<float3> positions;

		public void Execute(int index, TransformAccess transform)
		{
			positions[index] = transform.position;
		}
	}
}
