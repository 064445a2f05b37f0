/*
 * Base for effects applied to a VoxelFluid at a world point: Create stores both and then calls
 * OnStart, and each OnUpdate adds its elapsed time to age until IsFinished is set.
 */
using UnityEngine;

namespace brivatia
{
	public class VoxelFluidManipulator : MonoBehaviour
	{		
		protected Vector3 worldCentre;
		protected VoxelFluid fluid;
		protected float age;

		public bool IsFinished {get;set;}

		public void Create( VoxelFluid _fluid, Vector3 _worldCentre )
		{
			IsFinished = false;
			fluid = _fluid;
			worldCentre = _worldCentre;
			OnStart();
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnUpdate( float elapsed )
		{
			if (IsFinished) return;
			age += elapsed;
		}
	}
}
