/*
 * Holds tuning values for the voxel fluid physics as inspector fields, with a per-cell cap of 256
 * and MinFluidToFloatIn at half of that, 128.
 */
using UnityEngine;

namespace brivatia
{
	public class VoxelFluidPhysicsOptions : MonoBehaviour
	{
		public int globalResolution = 2;
		public float fixedFluidUpdatePeriod = 1.0f/8.0f;
		public float fluidRateDownPerSecond = 4096;
		public float fluidRateAlongPerSecond = 4096;
		public int fluidInletRate = 4096;
		public int fluidOutletRate = 4096;

		public const int MaxFluidPerCell = 256;
		public const int MinFluidToFloatIn = (MaxFluidPerCell / 2);
		
	}
}
