/*
 * Drives a second MomentumCommunicationCursor from two analog axes of one joystick instead of the
 * player's charge power, and mirrors the chosen colour on an optional ChargeLight. The mode logic
 * matches MomentumCommunicationController. ConnectGaps builds lines of touched points through the
 * shared manager, and AvoidOrBreak shows a reaction on the touched AI cursor. Osu has no case
 * here, so that mode does nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using static brivatia.MomentumCommunicationManager;

namespace brivatia
{
	public class MomentumCommunicationSecondaryController : MonoBehaviour
	{
		public enum eMode
		{
			ConnectGaps,
			AvoidOrBreak,
			Osu,
		}

		/// <summary>
		/// Joystick number used to build the axis names; for example, 2 reads "joystick 2 analog 8"
		/// and "joystick 2 analog 9".
		/// </summary>
		[SerializeField] private int port = 2;
		[Space]
		[SerializeField] private MomentumCommunicationCursor cursor;
		[SerializeField] private MomentumCommunicationManager manager;
		[SerializeField] private ChargeLight chargeLight;
		[SerializeField] private eMode mode;
		[SerializeField] private float maxTimeBetweenTouches = 2f;

		private EntityComponentChargePower chargePower;
		private bool initialised;

		private List<Vector2> targetsInCurrentLine = new();
		private float lastTouchTime;
		private MomentumCommunicationAI touchingAI;

		void Initialise()
		{
			chargePower = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentChargePower>();
			initialised = true;
		}

		void Update()
		{
			if (!AppManagerSomerville.IsGameAndMainPlayerReady)
				return;

			if (!initialised)
				Initialise();

			float vert = Input.GetAxis("joystick " + port + " analog 8");
			float horz = Input.GetAxis("joystick " + port + " analog 9");

			// Each axis counts as pressed above 0.1: vertical alone gives blue, horizontal alone
			// gives red, and both give purple. For example, vert 0.5 with horz 0.05 gives blue,
			// while a value of exactly 0.1 counts as released.
			if (vert > 0.1f && horz < 0.1f)
			{
				cursor.AddColour(MomentumCommunicationCursor.Colour.Blue);
				if (chargeLight)
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.Blue);
			}
			else if (horz > 0.1f && vert < 0.1f)
			{
				cursor.AddColour(MomentumCommunicationCursor.Colour.Red);
				if (chargeLight)
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.Red);
			}
			else if (vert > 0.1f && horz > 0.1f)
			{
				cursor.AddColour(MomentumCommunicationCursor.Colour.Purple);
				if (chargeLight)
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.Purple);
			}
			else
			{
				// When both axes are at or below 0.1 there is no input, which detaches the trail
				// and lets the cursor drift back.
				cursor.NoInput();
				if (chargeLight)
					chargeLight.SetNewCharge(EntityComponentChargePower.Power.None);
			}

			switch (mode)
			{
				case eMode.ConnectGaps:
					ConnectGapsUpdate();
					break;
				case eMode.AvoidOrBreak:
					if (manager.TouchesAICursor(cursor.GetCurrentPosition(), out MomentumCommunicationAI touchingAI))
					{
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
				default:
					break;
			}
		}

		void ConnectGapsUpdate()
		{
			// This is the same timeout as in the primary controller: after maxTimeBetweenTouches
			// without a new point, all touched points are released.
			if (lastTouchTime + maxTimeBetweenTouches < Time.time)
			{
				manager.CancelAllTouchedPoints();
				targetsInCurrentLine.Clear();
			}

			// Whether a line is still being drawn comes from the player's charge power, as in the
			// primary controller, while touches use this cursor's position.
			if (chargePower.currentPower != EntityComponentChargePower.Power.None)
			{
				if (manager.TouchesPoint(cursor.GetCurrentPosition(), true, out Point cluster)
					&& !targetsInCurrentLine.Contains(cluster.position))
				{
					targetsInCurrentLine.Add(cluster.position);
					lastTouchTime = Time.time;
				}
				return;
			}

			// Releasing after one point undoes its touch, and two or more points ask the manager
			// to try the next step.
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
