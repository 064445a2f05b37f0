/*
 * Base class for objects that react to the player's red charge. When the player is in zone, a
 * target claims the shared current-target slot. With positive power it calls ReceiveVibration and
 * accumulates time while the power equals the increment closest to targetFrequency, then fires
 * TriggerResonanceEffect on each matching frame after timeToTrigger. A power drop in the zone or
 * an exit from the zone calls OnStopVibrations once; other frames call NoVibrations. With
 * onlyOneTargetAtATime set, a target other than the claimed one only gets NoVibrations.
 */
using UnityEngine;

namespace brivatia
{
	public abstract class RedChargeTarget : SpawnableItem
	{
		[Range(0f, 1f)]
		public float targetFrequency = 0.5f;
		public float timeToTrigger = 1f;

		public ZoneBase zone;

		[SerializeField] private bool onlyOneTargetAtATime = true; 
		protected bool isActive { get; private set; }
		private float timer;

		private void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				float deltaTime = Time.deltaTime;

				// Another target holds the slot, so this one idles, and stillInZone is passed as
				// false whatever the player's position.
				if (onlyOneTargetAtATime && ProtoChargePower.currentRedChargeTarget && ProtoChargePower.currentRedChargeTarget != this)
				{
					NoVibrations(false, deltaTime);
					return;
				}

				Transform player = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
				
				if (zone.IsInside(player.position))
				{
					ProtoChargePower.currentRedChargeTarget = this;
					if(ProtoChargePower.currentRedChargePower > 0f)
					{
						ReceiveVibration(ProtoChargePower.currentRedChargePower, deltaTime);
						// The timer keeps its value on off-frequency frames, so on-frequency time
						// adds up across one active stretch.
						if (ProtoChargePower.GetClosestIncrement(targetFrequency) == ProtoChargePower.currentRedChargePower)
						{
							timer += deltaTime;
							if (timer >= timeToTrigger)
							{
								// Once the timer is reached this fires on every later matching
								// frame, so several subclasses here guard with a flag or disable
								// themselves.
								TriggerResonanceEffect(deltaTime);
							}
						}
						isActive = true;
					}
					else 
					{ 
						if(isActive)
						{
							OnStopVibrations(true); isActive = false; 
							// The timer is cleared only on a power drop inside the zone; leaving
							// the zone keeps it.
							timer = 0f;
						}
						NoVibrations(true, deltaTime);
					}
				}
				else
				{
					if (isActive)
					{
						OnStopVibrations(false);
						isActive = false;
						// Returning early leaves the slot claimed; it is cleared on the next
						// out-of-zone frame.
						return;
					}
					ProtoChargePower.currentRedChargeTarget = null;
					NoVibrations(false, deltaTime);
				}
			}
		}

		protected abstract void  TriggerResonanceEffect(float deltaTime);
		protected virtual void ReceiveVibration(float intensity, float deltaTime) { }
		protected virtual void OnStopVibrations(bool stillInZone) { }
		protected virtual void NoVibrations(bool stillInZone, float deltaTime) { }
		/// <summary>
		/// Frees the shared slot so a disabled target does not block the others.
		/// </summary>
		private void OnDisable()
		{
			if (ProtoChargePower.currentRedChargeTarget == this)
			{
				ProtoChargePower.currentRedChargeTarget = null;
			}
			
		}
	}
}
