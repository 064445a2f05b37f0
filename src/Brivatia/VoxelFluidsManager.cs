/*
 * Registry of VoxelFluid objects whose static IsInside returns the first active fluid containing a
 * point, or false with null when none does or no instance exists.
 */
using UnityEngine;

namespace brivatia
{
    public class VoxelFluidsManager : RegisteredObjectManagerSingleton< VoxelFluid >
	{
		public static bool IsInside( Vector3 position, out VoxelFluid found )
		{
			if (instance)
			{
				foreach (VoxelFluid fluid in instance.ActiveItems)
				{
					if (fluid.IsInside(position))
					{
						found = fluid;
						return true;
					}
				}
			}
			found = null;
			return false;
		}
    }
}
