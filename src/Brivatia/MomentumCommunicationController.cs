/*
 * Drives a MomentumCommunicationCursor from the player's charge power and runs one of three
 * minigame rules against a MomentumCommunicationManager. Each Update feeds a colour, or no input,
 * to the cursor, which uses it in its LateUpdate. The chosen mode then queries the manager with
 * the cursor's position: it links touched points into lines, reacts to AI cursors, or waits on
 * ordered targets held long enough. The ConnectGaps and Osu logic share lastTouchTime.
 */
using System.Collections.Generic;
using UnityEngine;
using static brivatia.MomentumCommunicationManager;

namespace brivatia
{
	public class MomentumCommunicationController : MonoBehaviour
	{
		public enum eMode
		{
			ConnectGaps,
			AvoidOrBreak,
			Osu,
		}

		[SerializeField] private MomentumCommunicationCursor cursor;
		[SerializeField] private MomentumCommunicationManager manager;
		[SerializeField] private eMode mode;
		/// <summary>
		/// Longest pause, in seconds, allowed between touching new points before the ConnectGaps
		/// line resets.
		/// </summary>
		[SerializeField] private float maxTimeBetweenTouches = 2f;

		private EntityComponentChargePower chargePower;
		private bool initialised;
		/// <summary>
		/// Positions of the points touched in the line being drawn. Positions are compared exactly,
		/// so a point already in the line is skipped.
		/// </summary>
		private List<Vector2> targetsInCurrentLine = new();
		private float lastTouchTime;
		private MomentumCommunicationAI touchingAI;
		private MomentumCommunicationTarget touchingTarget;

		void Initialise()
		{
			chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
			initialised = true;
		}

		void Update()
		{
			// Nothing runs until the game and main player exist, because Initialise needs the
			// player entity to look up its charge power.
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return;

			if (!initialised)
				Initialise();

			// This runs every frame because the cursor clears its input after each LateUpdate. A
			// frame without AddColour lets the cursor drift back.
			switch (chargePower.currentPower)
			{
				case EntityComponentChargePower.Power.Blue:
					cursor.AddColour(MomentumCommunicationCursor.Colour.Blue);
					break;
				case EntityComponentChargePower.Power.Red:
					cursor.AddColour(MomentumCommunicationCursor.Colour.Red);
					break;
				case EntityComponentChargePower.Power.Purple:
					cursor.AddColour(MomentumCommunicationCursor.Colour.Purple);
					break;
				case EntityComponentChargePower.Power.None:
				default:
					cursor.NoInput();
					break;
			}

			switch (mode)
			{
				case eMode.ConnectGaps:
					ConnectGapsUpdate();
					break;
				case eMode.AvoidOrBreak:
					if (manager.TouchesAICursor(cursor.GetCurrentPosition(), out var touchingAI))
					{
						// When a different AI is touched, only the previously touched one is
						// hidden, so at most one AI shows its reaction from this controller.
						if (this.touchingAI && this.touchingAI != touchingAI)
							this.touchingAI.HideAngr();
						this.touchingAI = touchingAI;
						touchingAI.DisplayAngr();
					}
					else if (this.touchingAI)
					{
						this.touchingAI.HideAngr();
						this.touchingAI = null;
					}
					break;
				case eMode.Osu:
					if (manager.TouchesTarget(cursor.GetCurrentPosition(), out var target))
					{
						// The hold timer restarts whenever the cursor moves onto a different
						// target. For example, with holdTime 0.5 and a touch at 10s, the touch is
						// confirmed on the first frame after 10.5s.
						if (touchingTarget != target)
						{
							touchingTarget = target;
							lastTouchTime = Time.time;
						}
						if (Time.time - lastTouchTime > target.holdTime)
						{
							manager.ConfirmTouch(target);
							touchingTarget = null;
						}
					}
					else
						touchingTarget = null;
					break;
				default:
					break;
			}
		}

		void ConnectGapsUpdate()
		{
			// If no new point was touched for maxTimeBetweenTouches, every touched point is
			// released. For example, a last touch at 5s with a 2s limit clears the line after 7s.
			// This also runs on every idle frame.
			if (lastTouchTime + maxTimeBetweenTouches < Time.time)
			{
				manager.CancelAllTouchedPoints();
				targetsInCurrentLine.Clear();
			}

			if (chargePower.currentPower != EntityComponentChargePower.Power.None)
			{
				if (manager.TouchesPoint(cursor.GetCurrentPosition(), true, out var cluster)
					&& !targetsInCurrentLine.Contains(cluster.position))
				{
					targetsInCurrentLine.Add(cluster.position);
					lastTouchTime = Time.time;
				}
				return;
			}

			// When the charge is released, a single touched point is not a line, so its touch is
			// undone. Two or more points ask the manager to advance, which only happens once every
			// point is touched.
			if (targetsInCurrentLine.Count > 0)
			{
				if (targetsInCurrentLine.Count == 1)
					manager.CancelTouchedPoint(targetsInCurrentLine[0]);
				else
					manager.TryNextStep();

				targetsInCurrentLine.Clear();
			}
		}
	}
}
