using UnityEngine;

namespace brivatia
{
	/// <summary>
	/// Sets the offset before the leg initialises, since Initialise reads overrideAnimationOffset.
	/// </summary>
	public class PolyPedLegSpawner : PrefabSpawner
	{
		[Header("Who Owns This Leg")]
		public PolyPedBase owner;
		[Header("You can specify the animation offset here")]
		public bool setAnimationOffset = false;
		public float animationOffset = 0.0f;

		public override GameObject OnTrySpawn()
		{
			GameObject spawned = base.OnTrySpawn();
			if(spawned)
			{
				PolyPedLeg leg = spawned.GetComponent<PolyPedLeg>();

				if (setAnimationOffset)
				{
					leg.overrideAnimationOffset = animationOffset;
				}
				
				// we only want to inform our owner once we have the leg created.
				// we cant block FixedUpdate to wait for the creation of an item to taked 1-20 frames
				owner.OnLegAdded();
			}

			return spawned;
		}
	}
}
