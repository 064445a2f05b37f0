using UnityEngine;

namespace brivatia
{
	public class SedimentVolume : MonoBehaviour
	{
		[SerializeField]
		private SedimentCube prefabToSpawn = default(SedimentCube);

		[SerializeField]
		private Transform spawnParent = default(Transform);

		[SerializeField, Range(10, 100)]
		private int sedimentCubesToSpawn = 50;

		[SerializeField]
		private float minLightValue = 0.5f;

		[SerializeField]
		private bool spawnAtRandomPositionsInVolume = default(bool);

		private SedimentCube[] sedimentCubes;

		private void Awake()
		{
			//these are setup in scene so lets just get the already pre spawned ones
			sedimentCubes = spawnParent.GetComponentsInChildren<SedimentCube>();

			foreach (SedimentCube cube in sedimentCubes)
				cube.Initialise();
		}

		public float AmountMelted()
		{
			return GetAmount(SedimentState.Liquid);
		}

		public float AmountSolid()
		{
			return GetAmount(SedimentState.Solid);
		}

		public float GetAmount(SedimentState state)
		{
			float amount = 0;
			// The loop runs over every cube found under spawnParent.
			for (int i = 0; i < sedimentCubes.Length; i++)
			{
				if (sedimentCubes[i].GetSedimentState() == state)
				{
					amount += 1;
				}
			}

			// Returns the share of counted cubes in the given state, from 0 to 1; for example, 10
			// liquid cubes out of 50 gives 0.2.
			return amount / sedimentCubes.Length;
		}



	}
}
