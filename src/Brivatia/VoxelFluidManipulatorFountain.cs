/*
 * Drains fluid from the cells near a centre point, in three phases driven by OnUpdate. The first
 * call gathers the cells within grabRadius. Later calls drain transferPerUpdate from them. Once a
 * drain call returns 0, the next call sets IsFinished.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
	public class VoxelFluidManipulatorFountain : VoxelFluidManipulator
	{
		public float grabRadius = 4;
		public int transferPerUpdate = 256;

		private enum eState { None, Start, Updating, Finished }
		private eState state = eState.Start;	
		float stateTimer;

		private int fluidRemaining;		
		List< int > sourceCells;

		public override void OnUpdate( float elapsed )
		{
			base.OnUpdate(elapsed);

			eState newState = eState.None;
			if (IsFinished == false)
			{
				switch (state)
				{
				case eState.Start:
				{	
					sourceCells = fluid.VerySlowFindCellsWithin(worldCentre, grabRadius);
					newState = eState.Updating;
				}
				break;

				case eState.Updating:
				{
					// The amount is fixed per call rather than per second, so the drain rate
					// follows the frame rate.
					if (fluid.DrainCellsEvenly( sourceCells, transferPerUpdate ) == 0)
						newState = eState.Finished;
				}
				break;

				case eState.Finished:
				{
					IsFinished = true;
				}
				break;
				}

				if (newState != eState.None)
				{
					state = newState;
					stateTimer = 0;
				}
				else
				{
					stateTimer += elapsed;
				}
			}
		}
	}
}
