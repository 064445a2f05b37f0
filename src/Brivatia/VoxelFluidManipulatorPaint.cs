/*
 * Drains fluid from cells near a centre point and adds it back along an upward path, carrying the
 * player with the fill point. OnStart fixes the direction and the start point. OnUpdate then
 * gathers the source cells on its first call and drains at transferPerSecond. It places the
 * drained amount at a point moved by animDistanceCurve over animPeriod seconds. It sets IsFinished
 * one update after the source runs dry or the period ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace brivatia
{
	public class VoxelFluidManipulatorPaint : VoxelFluidManipulator
	{
		public float grabRadius = 4;
		public int transferPerSecond = 256;
		public float paintDistance = 12;
		public AnimationCurve animDistanceCurve;
		public int animPeriod = 4;
		public float startOffsetDistance = 1;
		public int setFreezeTime = 16;
		private Vector3 playerOffset = new Vector3(0.0f, -0.5f, 0);

		private enum eState { None, Start, Updating, Finished }
		private eState state = eState.Start;	
		float stateTimer;	
		float drainCarry;
		List< int > sourceCells;
		Vector3 fullAnimTravel;

		Vector3 paintStart;
		Vector3 paintDirectionNormalised;

		public override void OnStart()
		{
			Vector3 cross = Vector3.up;
			{
				cross = AppManagerSomerville.singleton.gameSettings.currentPlayerTransform.forward;
				// The player's forward has its y replaced by 2 before normalising, so the path
				// leans steeply up: forward (0,0,1) becomes (0,2,1), about (0, 0.894, 0.447).
				cross.y = 2;

				paintDirectionNormalised = cross.normalized;
			}

			Vector3 toStart = startOffsetDistance * paintDirectionNormalised;
			paintStart = worldCentre + toStart;

			fullAnimTravel = paintDirectionNormalised * paintDistance;
		}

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
					bool complete = false;

					// Truncated to an int, with the remainder carried to later frames. At 256 per
					// second and a 1/60 s frame this is about 4; a frame shorter than 1/256 s may ask for 0.
					drainCarry += transferPerSecond * elapsed;
					int toDrain = (int) drainCarry;
					drainCarry -= toDrain;
					int drained = fluid.DrainCellsEvenly( sourceCells, toDrain );	
					if (drained > 0)
					{
						// age already includes this frame, added by the base OnUpdate; for
						// example, age 2 with animPeriod 4 samples the curve at 0.5, and the
						// result scales paintDistance along the direction from paintStart.
						float animZeroToOne = age / animPeriod;
						animZeroToOne = animDistanceCurve.Evaluate(animZeroToOne);
						Vector3 currentPos = animZeroToOne * paintDirectionNormalised * paintDistance + paintStart;
						
						// On every frame that drains something, the player is pinned just below
						// the fill point with no velocity and no gravity.
						Vector3 playerPos = currentPos + playerOffset;
						AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.PositionTracker.position = playerPos;
						AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.rigidBody.velocity = Vector3.zero;	
						AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.rigidBody.useGravity = false;

						fluid.FillFromCentre(currentPos, drained, setFreezeTime);	

						if (age >= animPeriod)
						{
							complete = true;
						}
					}
					else
					{												
						// Nothing drained although some was asked for means the source is empty; a
						// frame that asked for 0 is not taken as the end.
						complete = toDrain > 0;
					}
					if (complete == true)
					{						
						// Gravity is given back only here, so the player stays weightless for as
						// long as the path runs.
						AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.rigidBody.useGravity = true;
						newState = eState.Finished;
					}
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
