/*
 * Runs a hold-to-interact loop on each frame where the game and main player are ready. Inside the
 * zone, after a grab, holding ContextActionB makes the object take the shared
 * BaseInteraction.currentTarget slot and receive OnGrabUpdate calls; any other case ends contact
 * and gives the slot back. While another interactible holds the slot, this one keeps ending
 * contact. With a dummy animator set, a grab hides the player, turns off their physics and pins
 * them to the dummy until DetachPlayer undoes it. OnEndUpdate runs on every ready frame, after the
 * grab or end-contact step.
 */
using UnityEngine;

namespace brivatia
{
	public abstract class BaseInteractible : SpawnableItem
	{
		/// <summary>
		/// When true, a button that is already held as the player enters the zone starts a grab;
		/// otherwise only the frame of the press counts.
		/// </summary>
		[SerializeField]
		private bool allowPreemptiveGrab;
		[SerializeField]
		protected ZoneBase zone;
		[SerializeField]
		protected DummyAnimator johnDummy;

		protected bool isAttached;

		/// <summary>
		/// Set on a press and held until the release; it only changes while the player is inside
		/// the zone.
		/// </summary>
		private bool hasGrabbed;

		private void Update()
		{
			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				Transform johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
				float deltaTime = Time.deltaTime;
				if (BaseInteraction.currentTarget && BaseInteraction.currentTarget != this)
				{
					OnEndContact(false);
					OnEndUpdate(deltaTime);
				}
				else
				{
					if (zone.IsInside(johnTransform.position))
					{
						if (!hasGrabbed)
						{
							hasGrabbed = AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, allowPreemptiveGrab ? InputControllerSomerville.eTrigger.OnHeld : InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
						}
						else
						{
							// Stays true until the frame on which the button is released.
							hasGrabbed = !AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnFrameWeWereReleasedOnly);
						}
						if (hasGrabbed && AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.ContextActionB, InputControllerSomerville.eTrigger.OnHeld))
						{
							BaseInteraction.currentTarget = this;
							OnGrabUpdate(deltaTime, johnTransform);
							if (johnDummy)
							{
								HandleLocking(johnTransform);
							}
						}
						else
						{
							OnEndContact(true);
						}
					}
					else
					{
						OnEndContact(false);
					}
					OnEndUpdate(deltaTime);
				}
			}
		}

		/// <summary>
		/// The first locked frame swaps the player for the dummy; later frames only pin the player
		/// to the dummy's position again.
		/// </summary>
		private void HandleLocking(Transform johnTransform)
		{
			if (isAttached)
			{
				LockPlayer(johnTransform);
				return;
			}
			johnDummy.gameObject.SetActive(true);
			johnDummy.Initialize();
			AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(true);
			AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetPhysicsWanted(false);
			isAttached = true;
			LockPlayer(johnTransform);
		}

		protected void DetachPlayer()
		{
			// Because isAttached guards this, OnEndContact can call it every frame without
			// repeating the swap.
			if (isAttached)
			{
				AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetPhysicsWanted(true);
				AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().SetHidden(false);
				johnDummy.gameObject.SetActive(false);
				isAttached = false;
			}
		}

		protected abstract void OnGrabUpdate(float deltaTime, Transform johnTransform);

		protected virtual void LockPlayer(Transform johnTransform)
		{
			johnTransform.position = johnDummy.transform.position;
		}

		protected virtual void OnEndUpdate(float deltaTime)
		{

		}

		protected virtual void OnEndContact(bool stillInZone)
		{
			DetachPlayer();
			// Clears the slot only if this object holds it, so another interactible's claim is
			// never dropped.
			if (BaseInteraction.currentTarget == this)
			{
				BaseInteraction.currentTarget = null;
			}
		}

		protected bool GetLeftStick(out float horizontalInput, out float verticalInput)
		{
			bool input = false;
			input |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out horizontalInput, InputControllerSomerville.eTrigger.OnHeld);
			input |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out verticalInput, InputControllerSomerville.eTrigger.OnHeld);

			// Both axes are read before the test, and the sum of absolute values filters out small
			// drift; for example, 0.005 and 0.004 sum to 0.009 and return false.
			return input && Mathf.Abs(horizontalInput) + Mathf.Abs(verticalInput) > 0.01f;
		}
		protected bool GetRightStick(out float horizontalInput, out float verticalInput)
		{
			bool input = false;
			input |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryHorizontal, out horizontalInput, InputControllerSomerville.eTrigger.OnHeld);
			input |= AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(InputControllerSomerville.eControlType.SecondaryVertical, out verticalInput, InputControllerSomerville.eTrigger.OnHeld);

			return input && Mathf.Abs(horizontalInput) + Mathf.Abs(verticalInput) > 0.01f;
		}
	}
}
