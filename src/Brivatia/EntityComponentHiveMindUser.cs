/*
 * Links one entity to a hive mind group. OnJoin gathers the owner's interaction controller, IK
 * manager and navigation behaviour, creates a follow target object when navigation exists, and
 * marks the user as under control; OnLeave destroys that target and releases control. While
 * joined, the group steers the entity through UpdateFollowTarget, assigns or clears interactions
 * through DoOperate, and pairs users for hand holding. Each frame, the charge and hand-holding
 * indicator objects are toggled and the time under control is counted.
 */
namespace brivatia
{
	using System.Collections.Generic;
	using UnityEngine;
		
	public class EntityComponentHiveMindUser : EntityComponent
	{
		public enum eState { None, Idle, Interacting }
		public eState state { get; set; } = eState.Idle;

		public EntityComponentAINavigationInteractionBehaviours NavigationInteractionBehaviour { get; set; }

		[Header("Here you can supply some visuals to indicate group status")]
		public GameObject enabledOnBlueCharge;
		public GameObject enabledOnRedCharge;
		public GameObject enabledOnHandHolding;

		public bool InteractionWasSetByHiveMind { get; set; } = false;
		public bool HasReachedGroupSpreadPosition { get; set; } = false;

		public EntityComponentIKManagerBiped ikManager { get; set; }

		EntityComponentInteractionController interactionController;
		GameObject followTarget = null;

		CharacterItemInteractionBase targetInteraction = null;
	
		/// <summary>
		/// Busy means an interaction has been assigned; IsUsingTargetInteraction also requires that
		/// the interaction reports being in use by this owner.
		/// </summary>
		public bool IsBusy
		{
			get { return targetInteraction != null; }
		}

		public bool IsUsingTargetInteraction
		{
			get
			{
				return targetInteraction != null && targetInteraction.InUseBy(owner);

			}
		}

		/// <summary>
		/// True when the controller's intended interaction forbids moving around;
		/// interactionController must already have been fetched by OnJoin.
		/// </summary>
		public bool IsUsingAnyStaticIntendedInteraction
		{
			get
			{
				return interactionController.IntendedInteraction && !interactionController.IntendedInteraction.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround);
			}
		}

		public CharacterItemInteractionBase TargetInteraction
		{
			get { return targetInteraction; }
		}

		public float CurrentTimeInActiveHiveMind { get; set; } = 0.0f;

		private string OwnerName { get { return GetOwner().name; } }

		public GameObject FollowTarget { get { return followTarget; } }

		public bool IsUsingNavMesh { get { return NavigationInteractionBehaviour != null; } }

		private string LastDebug = "";
		bool currentlyHoldingHands = false;

		public bool IsUnderHiveMindControl { get { return isInActiveHiveMind; } }

		bool isInActiveHiveMind = false;

		Vector3 activeDirectionRequested = Vector3.zero;


		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);

			UpdateVisuals(elapsed);

			if (AppManagerSomerville.IsGameAndMainPlayerReady)
			{
				// The debug star above the owner is green when the target interaction is in use by
				// it and red otherwise, and the red case adds an arrow to the interaction centre.
				if (HelperEditorSettings.DebugHiveMindDebugInfo && TargetInteraction)
				{
					bool check = TargetInteraction.InUseBy(owner);
					DebugManager.DrawStar(Vector3.forward, OwnerPositionTracker.position + new Vector3(0, 2, 0), 0.4f, 0.2f, 3, check ? Color.green : Color.red, 0, true);

					if (!check)
					{
						DebugManager.DrawArrow(OwnerPositionTracker.position, TargetInteraction.InteractionCentre, Color.red, 0, true);
					}
				}

				// The timer only changes while the game-ready check passes; otherwise it keeps its
				// last value.
				if (isInActiveHiveMind)
				{
					CurrentTimeInActiveHiveMind += elapsed;
				}
				else
				{
					CurrentTimeInActiveHiveMind = 0;
				}
			}
		}

		public void OnJoin(HiveMind hiveMind)
		{
			interactionController = GetOwner().GetEntityComponent<EntityComponentInteractionController>();
			ikManager = GetOwner().GetEntityComponent<EntityComponentIKManagerBiped>();
			NavigationInteractionBehaviour = GetOwner().GetEntityComponent<EntityComponentAINavigationInteractionBehaviours>();

			// The follow target exists only for users with navigation, so UpdateFollowTarget works
			// only for them, and only after OnJoin.
			if (NavigationInteractionBehaviour)
			{
				if (hiveMind.optionalPrefabForTargetObject)
				{
					followTarget = GameObject.Instantiate(hiveMind.optionalPrefabForTargetObject);
				}
				else
				{
					// Without a prefab, an empty object is made and kept inactive.
					followTarget = new GameObject();
					followTarget.SetActive(false);
				}

				followTarget.transform.SetParent(owner.GetOriginalParent);
				followTarget.name = string.Format("{0}_HiveMindTarget", OwnerName);
				followTarget.transform.position = OwnerPositionTracker.position;
			}

			OnStartControl(hiveMind);
		}

		public void OnLeave(HiveMind hiveMind)
		{
			if (followTarget)
			{
				Destroy(followTarget);
				followTarget = null;
			}

			OnStopControl();
		}

		public void OnStartControl(HiveMind hiveMind)
		{
			isInActiveHiveMind = true;
		}

		/// <summary>
		/// Stops direct input, clears any shared charge, cancels navigation, restores normal
		/// movement speed and releases hand holding.
		/// </summary>
		public void OnStopControl()
		{
			isInActiveHiveMind = false;

			if (NavigationInteractionBehaviour)
			{
				NavigationInteractionBehaviour.StopDirectInput();
				if(NavigationInteractionBehaviour.interactionController)
					NavigationInteractionBehaviour.interactionController.SetSharingCharge(null);
				NavigationInteractionBehaviour.CancelCurrentNavigation(true);
			}
			SetWalkOnlyMode(false);
			DoSetHandHoldingIK(null);
		}

		public void UpdateFollowTarget(Vector3 position)
		{
			FollowTarget.transform.position = position;
			NavigationInteractionBehaviour.SetFollowTarget(FollowTarget, false);
		}

		/// <summary>
		/// This overload passes true to SetFollowTarget; the position-only overload passes false.
		/// </summary>
		public void UpdateFollowTarget(Vector3 position, Quaternion rotation) 
		{
			FollowTarget.transform.position = position;
			FollowTarget.transform.rotation = rotation;
			NavigationInteractionBehaviour.SetFollowTarget(FollowTarget, true);
		}

		public void StopOperratingIfHiveMindTriggeredThisInteraction()
		{
			if (InteractionWasSetByHiveMind)
			{
				DoOperate(null);
			}
		}

		/// <summary>
		/// Each listed interaction that this character is using is flagged as ignored and has its
		/// intent stopped; DoOperate(null) then clears whatever the hive mind assigned.
		/// </summary>
		public void IgnoreAndStopOperatingHiveMindInteractions(List<CharacterItemInteractionBase> interactionsAvailable)
		{
			for (int i = 0; i < interactionsAvailable.Count; i++)
			{
				var interaction = interactionsAvailable[i];
				if (interaction && interactionController.IsItemInUseByCharacter(interaction))
				{
					interactionController.SetInteractionIgnore(interaction, true);
					interactionController.StopIntent(interaction);
				}
			}
			DoOperate(null);
		}

		public void DoOperate(CharacterItemInteractionBase inputDevice)
		{
			// State is set before the controller check, so it changes even when the call then
			// returns with an error.
			state = inputDevice ? eState.Interacting : eState.Idle;

			if (interactionController == null)
			{
				DebugManager.PostError(string.Format("{0} needs an interactionController to operate {1}", OwnerName, inputDevice ? inputDevice.name : "null"));
				return;
			}

			if(NavigationInteractionBehaviour)
				NavigationInteractionBehaviour.KillAllPendingCommands();

			// Clearing when nothing is assigned does nothing beyond the state change and killing
			// pending commands.
			if (inputDevice == null && targetInteraction == null)						
				return;

			if (inputDevice)
				interactionController.SetIntent(inputDevice);
			else
				interactionController.StopIntent(targetInteraction);

			// InteractionWasSetByHiveMind is true only while an assignment made here is current,
			// so StopOperratingIfHiveMindTriggeredThisInteraction clears only those.
			targetInteraction = inputDevice;
			InteractionWasSetByHiveMind = targetInteraction != null;

		}


		public float CurrentInteractionTime()
		{
			if (interactionController && interactionController.IntendedInteraction && interactionController.IntendedInteraction.InUseBy(owner))
			{
				return interactionController.IntendedInteraction.CurrentTimeInUseByClient;
			}
			return 0.0f;
		}


		/// <summary>
		/// With a partner, this user's IK hand 1 takes the partner and the partner's hand 0 takes
		/// this owner. With null, only this user's flag is cleared and both of its hands are
		/// released; any partner's flag stays as it is.
		/// </summary>
		public void DoSetHandHoldingIK(EntityComponentHiveMindUser userBeingLead)
		{
			bool do_something = userBeingLead != null;
			currentlyHoldingHands = do_something;

			if (userBeingLead)
            {
				userBeingLead.currentlyHoldingHands = do_something;
            }

			if (!do_something)
			{
				if (ikManager)
				{
					ikManager.SetHandHolding(0,null);
					ikManager.SetHandHolding(1,null);
				}
				return;
			}
			
			// Both flags are set even when either IK manager is missing; only the IK linking needs
			// both.
			if (ikManager && userBeingLead.ikManager)
			{
				ikManager.SetHandHolding(1, userBeingLead.owner);
				userBeingLead.ikManager.SetHandHolding(0,owner);
				
			}
		}

		public void SetWalkOnlyMode(bool walkOnly)
		{
			if (NavigationInteractionBehaviour)
				NavigationInteractionBehaviour.SetMovementScale(walkOnly ? EntityComponentSimpleMover.eOverrideSpeedMode.ForceSlow : EntityComponentSimpleMover.eOverrideSpeedMode.None);
		}

		private void UpdateVisuals(float elapsed)
		{
			bool enableBlue = false;
			bool enableRed = false;
			bool enableHandHolding = false;

			if (interactionController)
			{
				// At most one of the blue and red indicators is on, since the active charge can't
				// equal both.
				enableBlue = interactionController.GetActiveCharge() == EntityComponentChargePower.Power.Blue;
				enableRed = interactionController.GetActiveCharge() == EntityComponentChargePower.Power.Red;
			}

			enableHandHolding = currentlyHoldingHands;

			Utils.EnsureActive(enabledOnBlueCharge, enableBlue);
			Utils.EnsureActive(enabledOnRedCharge, enableRed);
			Utils.EnsureActive(enabledOnHandHolding, enableHandHolding);
		}

		public void SetDebug(string debug)
		{
			LastDebug = debug;
		}

		public override bool GetDebug(out string text)
		{

			text = "";

			
			// LastDebug is cleared after each read, so each SetDebug message appears in one
			// readout only; outside active control nothing is returned and the message is kept.
			if (isInActiveHiveMind)
			{
				text = string.Format("HiveMind {0}", UnityUtils.AddRichTextColourTag(LastDebug, Color.yellow));
				LastDebug = "";
				return true;
			}
			

			return false;
		}
	}
}
