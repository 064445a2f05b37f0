/*
 * A base Unity component for an item a character can interact with. It decides whether a given
 * client may use the item, checking availability, flat distance, client type, the client's
 * interaction controller and the required input. It holds the current client from
 * OnInteractionStart until an end is requested. Each eligible OnUpdate runs a fixed pipeline:
 * prompts and the auto-locomotion zone are created once, then the input latch, use time, early
 * placement-goal snapping, charge state, end check, linked objects, transmitter output and
 * client-facing yaw are updated. Subclasses change behaviour through virtual hooks such as
 * GetTransmitterData, GetIdealInteractionLocation and IsUserInContactWithItem. Start calls OnStart
 * to cache colliders, rigidbodies, the placement goal user and IK poses, which later steps read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
[AddComponentMenu("brivatia/Interactions/CharacterItemInteractionBase")]
public class CharacterItemInteractionBase : RegisteredObject
{
	[Header("Activation Criteria")]
	public CharacterItemInteractionStyle.eType activationCriteria = CharacterItemInteractionStyle.eType.Cylinder_50x50;

	[ConditionalHideAttribute(nameof(activationCriteria), ConditionalHideAttribute.Comparer.NotEqual, (int)CharacterItemInteractionStyle.eType.UseBoundingZone)]
	public Transform customActivationCentre;
	[AddButton(AddTo.NewChild)]
	public ZoneBase boundingZone;

	[Header("Primarily for Erik - when carrying a big item (fox toy)")]
	public bool clientUsesLargerColliderWhenInUse;
	public float clientRadiusWhenItemInUse = 0.25f;

	[Tooltip("Ignore activation range when in 2D mode?")]
	public bool ignoreFacingTargetWhenIn2D = true;

	[Tooltip("How wide an arc is there to the interaction point?")]
	[Range(0f, 180f)]
	public float activationFacingRange = 90f;

	[Tooltip("Has the item got a single approach - e.g. a front")]
	public bool approachItemFromFront;

	[Tooltip("DEPRECATED - We calculate approach angle based on activation point and interaction point")]
	public float activationFacingOffset;

	/// <summary>
	/// Set once in OnStart from CalcActivationFacingOffset, and used by CentralAngleOfApproach
	/// instead of the public activationFacingOffset field.
	/// </summary>
	private float _ActivationFacingOffset
	{
		get; set;
	}

	[Header("Who can use this?")]
	public eClientBase clientBase;
	public enum eClientBase
	{
		Everyone,
		PlayerOnly,
		NPCOnly,
		Custom
	}
	public List<AssetTagID> customUsers;

	/// <summary>
	/// When no controller is cached, fills the cache from the app's player interaction controller.
	/// The return value is still only the letPlayerControlMeRemotely flag, whatever controller is
	/// found.
	/// </summary>
	public bool IsUnderActiveRemoteControl()
	{
		if (interactionController == null)
        {
			// For unit testing and odd guys..
			interactionController = AppManagerSomerville.Helper_PlayerInteractionController;
        }
		return letPlayerControlMeRemotely;
	}

	/// <summary>
	/// A one-shot send request: ShouldSendDataThisFrame reads it, and UpdateTransmitter clears it
	/// once it has made a send pass.
	/// </summary>
	public bool updateSentDataThisFrame { get; set; }
	/// <summary>
	/// Captured from GetTransmitterData in OnInteractionStart, so it holds the item's value at the
	/// moment the current client took it.
	/// </summary>
	public float ValueOnInteractionStart { get; protected set; }

	/// <summary>
	/// OnInteractionStart sets this to false and ForceFinishInteraction sets it to true.
	/// </summary>
	public bool ReleaseUserLock { get; set; }

	[Header("What sort of input is required")]
	public eUserInputStyle inputStyle = eUserInputStyle.GrabOnly;

	public enum eUserInputStyle
	{
		None,
		ChargeOnly,
		ChargeOrGrab,
		GrabOnly,
		SecondaryInteractButton,
		PrimaryOrSecondaryInteractButton,
		ForNPCUseOnly_DEPRECATING_USE_CLIENTBASE,
		GrabToOperateChargeToChargeOnly
	}

	[Header("Does this interaction only want a blue or red charge etc?")]
	public eChargeRestriction chargeRestriction;
	public enum eChargeRestriction
	{
		None,
		BlueOnly,
		RedOnly,
		PurpleOnly
	}

	[Header("You can define when an interaction is chargable with this range")]
	[MinMax(0f, 1f)]
	public Vector2 chargeActiveRange = new Vector2(0f, 1f);

	[Header("Normally if this objects gets disabled we should stop being carried/used at the same time")]
	public bool forceFinishInteractionWhenWeAreDisabled = true;

	[Header("Should the user be forced to use this item forever until LGL says we can stop etc?")]
	public bool lockUserIntoInteraction;
	protected Collider[] colliders;
	protected Rigidbody[] rigidbodies;
	protected EntityBase currentClient;
	protected EntityComponentIKManagerBiped entityComponentIKManager;
	protected EntityComponentInteractionController interactionController;
	protected AnimIKManager animIKManager;
	protected float lastValueSent;
	protected bool isReceivingData;

	[Header("Is this item associated with an inventory item?")]
	public GameItemDefinition linkToInventoryItem;

	[Tooltip("Target we send any charge to")]
	[AddButton(AddTo.Self)]
	public ElectricalConduit ourConduit;

	[Tooltip("If this controls an external item - add a Transmitter to send out the control values")]
	[AddButton(AddTo.Self)]
	public SceneCommunicatorTransmitter sceneCommunicatorTransmitter;

	[ConditionalHide(nameof(sceneCommunicatorTransmitter), ConditionalHideAttribute.Comparer.IsNotNull)]
	[Tooltip("Set this to only send the data once after player has finished manipulating the item")]
	public bool onlyTransmitDataOnFinishInteracting;
	/// <summary>
	/// Set by CheckForInteractionEnd or ForceFinishInteraction and cleared by OnInteractionStart.
	/// While it is true, IsInUse is false even if currentClient is still assigned.
	/// </summary>
	protected bool InteractionEndRequested { get; set; }
	protected bool InteractionUpdateTemporarilyLocked { get; set; }
	/// <summary>
	/// Written together with the lock flag by SetInteractionLock; it starts at 1 until a lock value
	/// is given.
	/// </summary>
	protected float InteractionLockedMaxValue { get; set; } = 1f;
	public float CurrentTimeInUseByClient { get; protected set; }
	protected bool UserHasUsedGrabInteraction { get; set; }
	public AutoLocoInteractionZone AutoNavControlled { get; set; }
	protected bool sendDataOnEndInteractionPending;
	protected PlacementGoalUser goalUser;
	protected PlacementGoal goalOwned;
	protected IKPoseBase[] ikPoses;
	protected bool isDisabled;
	public bool ChargeIsInProgress;

	[Tooltip("Set special restrictions here")]
	[AddButton(AddTo.Self)]
	public InteractionDataRestrictions restrictions;

	[Header("Should part of this item always face the client (yaw) - e.g. the IK hand positions on a round item")]
	public Transform rotateToFaceClient;

	[Header("If special things happen when being used/picked up etc set the objects to enable/disable here")]
	[Separator]
	[Space]
	public GameObject enableWhenInteracting;
	public GameObject enableWhenNotInteracting;

	[Header("Enable objects when in certain situations only (POI for example)?")]
	public GameObject enableWhenInteractionAvailableButNotInUse;
	public GameObject enableWhenInteractionAvailableOrInUse;
	[Header("Disable All POI When Active")]
	public bool disableAllPOI;


	[Header("Enable some visuals when this item is being charged?")]
	public ParticleSystem blueChargingFX;
	public ParticleSystem redChargingFX;

	[Header("This optional item gets enabled only when the player is within activation range/direction etc")]
	public GameObject activeWhenPlayerCloseEnoughToInteract;

	[Header("Does the character tire as they use this item?")]
	public float currentEnergyExpendedWithUse;

	[Header("Prototyping remote control of input devices")]
	public bool letPlayerControlMeRemotely;

	/// <summary>
	/// The setter calls UpdateExtras(0) at once, so the linked enable/disable objects reflect the
	/// new state without waiting for the next OnUpdate.
	/// </summary>
	public bool IsDisabled
	{
		get
		{
			return isDisabled;
		}
		set
		{
			isDisabled = value;
			UpdateExtras(0f);
		}
	}

	[Header("When attached to a rope and not on a placement goal set this true")]
	public bool _ignoreInitialPlacementGoalCheck;

	public virtual bool IsUsingIK
	{
		get
		{
			return ikPoses != null && ikPoses.Length > 0;
		}
	}
	public bool HasNoUserInputRequirement
	{
		get
		{
			return inputStyle == eUserInputStyle.None;
		}
	}
	public virtual bool ItemCanShareControlWithOthers
	{
		get
		{
			return HasNoUserInputRequirement;
		}
	}
	public EntityComponentChargePower.Power CurrentCharge { get; private set; }
	/// <summary>
	/// A linear search of the rigidbodies cached in OnStart; it returns false before OnStart has
	/// run.
	/// </summary>
	public bool ContainsRigidBody(Rigidbody rigidbody)
	{
		if (rigidbodies != null)
		{
			for (int i = 0; i < rigidbodies.Length; i++)
			{
				if (rigidbodies[i] == rigidbody)
                {
					return true;
                }
			}
		}
		return false;
	}

	public Vector3 OurPosition
    {
        get
        {
			return transform.position;
        }
    }
	public Vector3 OurForward
	{
		get
		{
			return transform.forward;
		}
	}
	/// <summary>
	/// Only the vertical part is zeroed; the vector is not normalized, so it gets shorter as the
	/// item pitches up or down.
	/// </summary>
	public Vector3 OurFlatForward
	{
		get
		{
			Vector3 v = transform.forward;
			v.y = 0f;
			return v;
		}
	}

	public float CentralAngleOfApproach
    {
        get
        {
			// The item's world yaw plus the offset computed at start; for example, a yaw of 90
			// with an offset of -30 gives 60.
			return transform.eulerAngles.y + _ActivationFacingOffset;
        }
    }
	public float CentralAngleOfApproachEditor(float yawOffset)
	{
		return transform.eulerAngles.y + yawOffset;
	}

	public virtual bool IsInUse
	{
		get
		{
			// A client counts only until an end is requested, so this turns false as soon as
			// CheckForInteractionEnd fires, before the client is cleared.
			return currentClient != null && !InteractionEndRequested;
		}
	}
	public virtual bool IsInUseByPlayer
	{
		get
		{
			// Reads the controller cached in OnInteractionStart, not one looked up from
			// currentClient.
			return currentClient != null && !interactionController.IsUnderAIControl;
		}
	}

	public virtual bool ItemFullyInUse
	{
		get
		{
			return IsInUse;
		}
	}

	public virtual bool ItemVisualsActive
	{
		get
		{
			return IsInUse;
		}
	}

	public virtual Vector3 InteractionCentre
    {
        get
        {
			// A bounding-zone style with neither a custom centre nor a zone shows an error dialog
			// and falls back to the item's own position.
			if (customActivationCentre == null && activationCriteria == CharacterItemInteractionStyle.eType.UseBoundingZone && boundingZone == null)
			{
				DebugManager.PostErrorDialog(nameof(InteractionCentre), $"{name} has no zone set for its interaction area - but is set as UseBoundingZone", "ok", true);
				return transform.position;
			}
			if (!customActivationCentre)
			{
				// With no custom centre, the bounding zone's centre is used only for the
				// UseBoundingZone style; every other style uses the transform position.
				return activationCriteria != CharacterItemInteractionStyle.eType.UseBoundingZone ? transform.position : boundingZone.Center();
			}
			return customActivationCentre.position;
		}
	}
	public virtual Quaternion InteractionRotation
	{
		get
		{
			return !customActivationCentre ? transform.rotation : customActivationCentre.rotation;
		}
	}

	public EntityComponentChargePower.State LastChargePowerUsed { get; set; }
	public float TimeSinceChargePowerStartedUsing { get; set; }
	public float TimeSinceChargePowerFinishedUsing { get; set; }

	public void Teleport(Vector3 position)
	{
		transform.position = position;
	}

	protected EntityComponentInteractionController FindInteractionController(EntityBase client)
	{
		// Uses Unity's object truthiness, so a destroyed client is treated like null.
		if (!client)
		{
			return null;
		}
		return client.cached_EntityComponentInteractionController;
	}

	/// <summary>
	/// Refuses when the item is disabled, when the client has no interaction controller, or when
	/// the linked inventory item is already in use by that controller. Otherwise the controller's
	/// own IsAbleToInteract decides.
	/// </summary>
	protected bool IsAbleToInteract(EntityBase client)
	{
		if(isDisabled)
        {
			return false;
        }
		EntityComponentInteractionController entityComponentInteractionController = FindInteractionController(client);
		if (entityComponentInteractionController)
		{
			if (linkToInventoryItem && entityComponentInteractionController.IsInventoryItemInUse(linkToInventoryItem))
			{
				return false;
			}
			return entityComponentInteractionController.IsAbleToInteract();
		}
		return false;
	}

	protected bool IsFarEnoughAwayToIgnore(EntityBase client, float range = 2f)
	{
		// The height difference is dropped, so only distance on the horizontal plane counts.
		Vector3 b = client.WorldPosition - InteractionCentre;
		b.y = 0f;
		float rangeSquared = range * range;
		return b.sqrMagnitude > rangeSquared * rangeSquared;
	}

	/// <summary>
	/// A client being ignored may be reconsidered once it is far away, or once the interaction
	/// style no longer accepts it from where it stands.
	/// </summary>
	public virtual bool CanClientStopIgnoring(EntityBase client)
	{
		return IsFarEnoughAwayToIgnore(client) || !CharacterItemInteractionStyle.CanClientInteractWithItem(this, client.IsIn2dMode(), client.cached_EntityComponentInteractionController, false);
	}

	// Quick helper function for checking if a client can, umm, be a client
	public bool DoesClientBaseMatch(EntityBase client)
    {
		// Custom checks only membership of customUsers. PlayerOnly and NPCOnly are decided by
		// whether the client's controller is under AI control. Everyone always passes.
		if (clientBase == eClientBase.Custom)
		{
			if (!customUsers.Contains(client.assetTagID))
			{
				return false;
			}
		}
		else if (clientBase != eClientBase.Everyone)
		{
			bool isAIControlled = FindInteractionController(client).IsUnderAIControl;
			if (isAIControlled)
			{
				if (clientBase == eClientBase.PlayerOnly) return false;
			}
			else
            {
				if (clientBase == eClientBase.NPCOnly) return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Cheap rejections run first: a null client, an item not available for use, a far-away client
	/// and a wrong client type. Only after those are the controller and the style's geometric test
	/// consulted.
	/// </summary>
	public virtual bool CanClientInteract(EntityBase client, bool ignoreInputRequirements)
	{
		if(client == null)
        {
			return false;
        }

		if(!IsAvailableForUse())
		{
			return false;
		}

		if (IsFarEnoughAwayToIgnore(client))
		{
			return false;
		}
		if (!DoesClientBaseMatch(client))
		{
			return false;
		}
		
		bool result = IsAbleToInteract(client) && CharacterItemInteractionStyle.CanClientInteractWithItem(this, client.IsIn2dMode(), client.cached_EntityComponentInteractionController, false);
		// Input is checked only when the caller asks for it; for example, passing
		// ignoreInputRequirements=true answers whether the client could interact if it pressed the
		// right button.
		if (result && !ignoreInputRequirements)
		{
			result = HasRequiredInput(client);
			// The deprecated NPC-only input style still refuses any client not under AI control,
			// but only on this input-checked path.
			if (inputStyle == eUserInputStyle.ForNPCUseOnly_DEPRECATING_USE_CLIENTBASE && !FindInteractionController(client).IsUnderAIControl)
			{
				return false;
			}
		}
		return result;
	}

	public bool InUseBy(EntityBase entity)
	{
		return currentClient == entity && IsInUse;
	}

	/// <summary>
	/// The None style needs no input. Otherwise the client's controller must report some interact
	/// style other than None toward this item.
	/// </summary>
	protected virtual bool HasRequiredInput(EntityBase client, bool ignoreWhenJustCharging = false)
	{
		if (inputStyle == eUserInputStyle.None)
		{
			return true;
		}
		EntityComponentInteractionController entityComponentInteractionController = FindInteractionController(client);
		return entityComponentInteractionController && entityComponentInteractionController.WantsToInteractWith(this, ignoreWhenJustCharging) != EntityComponentInteractionController.eInteractStyle.None;
	}

	public virtual StateDrivenCharacterBase.eHighLevelAction ControlsUsersHighLevelAction()
	{
		return StateDrivenCharacterBase.eHighLevelAction.None;
	}
	public virtual bool AllowUserTurnAround()
	{
		return true;
	}

	/// <summary>
	/// Only stores the lock state and value; this base class does not read either of them again.
	/// </summary>
	public virtual void SetInteractionLock(bool locked, float lockValue)
	{
		InteractionUpdateTemporarilyLocked = locked;
		InteractionLockedMaxValue = lockValue;
	}

	public virtual void UpdateAnimVars(StateDrivenCharacterAnimatorVars vars)
	{
	}

	public EntityBase GetCurrentClient()
	{
		return currentClient;
	}

	/// <summary>
	/// Works against currentClient; with no client, IsAbleToInteract finds no controller and this
	/// returns false.
	/// </summary>
	protected bool HasRequiredInputAndAbleToInteract()
	{
		if(isDisabled)
        {
			return false;
        }
		EntityBase entityBase = currentClient;
		return IsAbleToInteract(entityBase) && HasRequiredInput(entityBase);
	}

	public virtual bool Is180Allowed
	{
		get
		{
			return true;
		}
	}

	public virtual bool IsActionAllowed(PlayerStatus.ePlayerAction action)
	{
		if (restrictions && restrictions.IsActionRestricted(action))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// By default objects will allow activation when not in use, but maybe this object wants to enter another state where it can only be used when this function says so
	/// </summary>
	/// <returns></returns>
	public virtual bool IsAvailableForUse()
	{
		// False while a client holds the item, while it is disabled, or while its GameObject is
		// inactive in the hierarchy.
		return !IsInUse && !isDisabled && gameObject.activeInHierarchy;
	}

	public virtual bool IsIKActive()
	{
		return IsInUse;
	}

	public virtual bool IsUserInContactWithItem()
	{
		return IsInUse;
	}

	public virtual void OnAttachedToPlacementGoal()
	{
	}

	public virtual void OnReleaseFromPlacementGoal()
	{
	}

	/// <summary>
	/// Returns false without a goal user, or when asked to take the goal already owned. Otherwise
	/// it first releases any owned goal, calling OnUse(false) and the release hook, then claims the
	/// new goal if one is given. A null goal therefore just releases and returns true.
	/// </summary>
	public virtual bool SetPlacementGoal(bool setInUse, PlacementGoal goal, out Vector3 goalPosition, out Quaternion goalRotation)
	{
		goalPosition = Vector3.zero;
		goalRotation = Quaternion.identity;
		if (!goalUser)
		{
			return false;
		}
		if (setInUse && goal == goalOwned)
		{
			return false;
		}
		if (goalOwned)
		{
			goalOwned.OnUse(goalUser, false);
			goalOwned = null;
			OnReleaseFromPlacementGoal();
		}
		if (goal)
		{
			goalOwned = goal;
			if (setInUse)
			{
				goalOwned.OnUse(goalUser, true);
			}
			// Starts from the goal's transform and the rotation the goal computes for this user.
			goalPosition = goalOwned.transform.position;
			goalRotation = goalOwned.CalcPlacementRotation(goalUser);
			if (goalUser.attachmentPoint)
			{
				// Shifts the item so its attachment point, not its root, lands on the goal. For
				// example, an attachment point 0.5 above the root with an unrotated goal puts the
				// root 0.5 below the goal.
				goalPosition -= goalOwned.transform.rotation * (goalUser.attachmentPoint.position - goalUser.transform.position);
			}

			OnAttachedToPlacementGoal();
		}
		return true;
	}

	protected virtual bool CheckForPlacementGoal(ref Vector3 goalPosition, ref Quaternion goalRotation, bool setInUse = true)
	{
		if (goalUser)
		{
			// While held, the catchment test samples the client's position tracker; otherwise it
			// uses the item's own transform. The final flag is true only for a client not in 2D
			// mode.
			Vector3 samplePosition = currentClient ? currentClient.PositionTracker.position : transform.position;
			Quaternion sampleRotation = currentClient ? currentClient.PositionTracker.rotation : transform.rotation;
			PlacementGoal goal = PlacementGoalManager.IsWithinCatchment(goalUser, samplePosition, sampleRotation, currentClient ? !currentClient.IsIn2dMode() : false);
			if (goal && SetPlacementGoal(setInUse, goal, out goalPosition, out goalRotation))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The base overload ignores inputPosition and returns the same location as the parameterless
	/// version.
	/// </summary>
	public virtual void GetIdealInteractionLocation(Vector3 inputPosition, out Vector3 position, out Quaternion rotation)
	{
		GetIdealInteractionLocation(out position, out rotation);
	}

	public virtual void GetIdealInteractionLocation(out Vector3 position, out Quaternion rotation)
	{
		// The base location is the interaction centre with the item's own rotation; subclasses may
		// move it off the centre.
		position = InteractionCentre;
		rotation = transform.rotation;
	}

	public override bool DoRegister(bool register)
	{
		return RegisteredObjectManagerSingleton<CharacterItemInteractionBase>.Register(this, register);
	}

	private void Start()
	{
		OnStart();
	}

	/// <summary>
	/// Returns the signed yaw from the item's flat forward to the flat direction from the ideal
	/// location toward the interaction centre. In the base class both points coincide, the
	/// direction is zero, and the angle comes out as 0.
	/// </summary>
	public float CalcActivationFacingOffset()
	{
		GetIdealInteractionLocation(out var p, out var _);
		Vector3 from = InteractionCentre - p;
		Vector3 to = transform.forward;
		from.y = 0f;
		to.y = 0f;
		return Vector3.SignedAngle(to, from, Vector3.up);
	}
	/// <summary>
	/// Caches child components once; ContainsRigidBody, IsUsingIK and placement-goal handling all
	/// rely on these arrays.
	/// </summary>
	public virtual void OnStart()
	{
		_ActivationFacingOffset = CalcActivationFacingOffset();

		colliders = gameObject.GetComponentsInChildren<Collider>();
		rigidbodies = gameObject.GetComponentsInChildren<Rigidbody>();
		goalUser = gameObject.GetComponentInChildren<PlacementGoalUser>();
		ikPoses = gameObject.GetComponentsInChildren<IKPoseBase>();
		if (activeWhenPlayerCloseEnoughToInteract)
		{
			Utils.EnsureActive(activeWhenPlayerCloseEnoughToInteract, false);
		}
		// An item that can use a placement goal has its first rigidbody made kinematic, so it does
		// not fall before OnUpdate's first goal checks. DisableGravityDuringStartup records that
		// this class made it kinematic.
		if (!_ignoreInitialPlacementGoalCheck && goalUser && rigidbodies.Length != 0 && !rigidbodies[0].isKinematic)
		{
			rigidbodies[0].isKinematic = true;
			DisableGravityDuringStartup = true;
		}
	}

	protected bool DisableGravityDuringStartup { get; set; }
	public bool IsAttachedToPlacementGoal
    {
        get
        {
			return goalOwned;
        }
    }

    public bool PlayerInterestedLastFrame { get; set; }

    /// <summary>
    /// Clears any end request, records the client, and caches the client's controller and IK
    /// components for later per-frame use.
    /// </summary>
    public virtual void OnInteractionStart(EntityBase client)
	{
		InteractionEndRequested = false;
		currentClient = client;
		interactionController = FindInteractionController(currentClient);
		entityComponentIKManager = client.GetEntityComponent<EntityComponentIKManagerBiped>();
		animIKManager = client.GetEntityComponent<AnimIKManager>();
		ValueOnInteractionStart = GetTransmitterData();
		ReleaseUserLock = false;
	}
	/// <summary>
	/// Clears the client at once rather than waiting for CheckForInteractionEnd, and marks the user
	/// lock as released.
	/// </summary>
	public virtual void ForceFinishInteraction()
	{
		currentClient = null;
		InteractionEndRequested = true;
		ReleaseUserLock = true;
	}

	protected override void Disable()
	{
		base.Disable();
		// Ends the interaction on disable only if an interaction is active and the option allows
		// it.
		if (IsInUse && forceFinishInteractionWhenWeAreDisabled)
		{
			ForceFinishInteraction();
		}
	}

	/// <summary>
	/// Sets the flag the first time the controller reports a Grab toward this item during use. It
	/// is reset only when there is no client or no cached controller.
	/// </summary>
	private void RecordUserGrabInteraction()
	{
		if (currentClient && interactionController)
		{
			if (interactionController.WantsToInteractWith(this) == EntityComponentInteractionController.eInteractStyle.Grab && !UserHasUsedGrabInteraction)
			{
				UserHasUsedGrabInteraction = true;
				return;
			}
		}
		else
		{
			UserHasUsedGrabInteraction = false;
		}
	}

	protected void UpdateInputLatch()
	{
		// Only grab-based input styles latch input.
		if (inputStyle != eUserInputStyle.GrabOnly
															&& inputStyle != eUserInputStyle.ChargeOrGrab
																&& inputStyle != eUserInputStyle.GrabToOperateChargeToChargeOnly)
		{
			return;
		}
		// Releasing the item clears the latch, so the next use latches once again.
		if(!IsInUse)
        {
			inputLatchSet = false;

			return;
        }
		// Latches the TriggerMantel input once per use, on the first update with a client, through
		// the client's state-driven character if it has one.
		if(!inputLatchSet)
        {
			inputLatchSet = true;
			var stateDriven = currentClient.GetEntityComponent<EntityComponentMasterPlayerController>()?.stateDrivenCharacter;
			if (stateDriven)
			{
				stateDriven.LatchInput(InputControllerSomerville.eDigitalInput.TriggerMantel);
			}
		}
	}

	private bool promptsHaveBeenSet = false;
	private bool inputLatchSet;

	[Header("Does this have interaction prompts?")]
	public List<InGamePromptManager.eGamePrompt> prompts;
	/// <summary>
	/// Does nothing until the game and main player are ready, or when elapsed is zero or negative.
	/// That also delays the placement-goal countdown and the one-time setup steps.
	/// </summary>
	public override void OnUpdate(float elapsed)
	{
		if (!AppManagerSomerville.IsGameAndMainPlayerReady || elapsed <= 0)
		{
			return;
		}
		// Prompts are created only once, on the first eligible update; the prompts list must not
		// be null, and None entries are skipped.
		if (!promptsHaveBeenSet)
		{
			for (int i = 0; i < prompts.Count; i++)
			{
				if (prompts[i] != InGamePromptManager.eGamePrompt.None)
				{
					InGamePromptManager.CreateInteractionPrompt(prompts[i], this);
				}
			}
			promptsHaveBeenSet = true;
		}
		EnsureAutoLocoDataCreated();
		RecordUserGrabInteraction();

		UpdateInputLatch();
		
		if (IsInUse)
		{
			CurrentTimeInUseByClient += elapsed;
		}
		else
		{
			CurrentTimeInUseByClient = 0f;
		}
		// Runs at most checkForPlacementGoalOnFirstUpdates times, which starts at 2. A goal hit
		// snaps the item's position, and its rotation unless the goal allows free yaw, then stops
		// the countdown.
		if (checkForPlacementGoalOnFirstUpdates > 0)
		{
			checkForPlacementGoalOnFirstUpdates--;
			Vector3 position = Vector3.zero;
			Quaternion rotation = Quaternion.identity;
			if (CheckForPlacementGoal(ref position, ref rotation))
			{
				transform.position = position;
				if (!goalOwned.allowFreeYawRotation)
				{
					transform.rotation = rotation;
				}
				checkForPlacementGoalOnFirstUpdates = 0;
			}
			else if (checkForPlacementGoalOnFirstUpdates == 0 && DisableGravityDuringStartup)
			{
				rigidbodies[0].isKinematic = false;
				DisableGravityDuringStartup = false;
			}
		}
		// The order matters: the end check sees this frame's charge state, and UpdateExtras and
		// UpdateTransmitter see the end request it may have raised.
		UpdateChargeStatus(elapsed);
		CheckForInteractionEnd();
		UpdateExtras(elapsed);
		UpdateTransmitter();
		UpdateFacingClient(currentClient);
		// Energy use is reported to the cached controller every frame while there is a client,
		// even if an end has been requested.
		if(currentClient && currentEnergyExpendedWithUse > 0f)
        {
			interactionController.SetItemEnergyUseRate(currentEnergyExpendedWithUse);
        }

		// Others set PlayerInterestedLastFrame during the frame. Clearing it after use means the
		// object stays visible only while it keeps being set each frame.
		Utils.EnsureActive(activeWhenPlayerCloseEnoughToInteract, PlayerInterestedLastFrame);
		PlayerInterestedLastFrame = false;
	}

	/// <summary>
	/// Yaws the part in world space toward the client on the flat plane; for example, a client due
	/// +x of the part gives an angle of 90. A zero offset is skipped, leaving the last rotation.
	/// </summary>
	public virtual void UpdateFacingClient(EntityBase client)
	{
		if(client && rotateToFaceClient)
		{
			Vector3 toClient = client.WorldPosition - rotateToFaceClient.position;
			toClient.y = 0f;
			if (toClient != Vector3.zero)
			{
				float angle = Vector3.SignedAngle(Vector3.forward, toClient, Vector3.up);
				rotateToFaceClient.rotation = Quaternion.AngleAxis(angle, Vector3.up);
			}
		}
	}

	public virtual void CheckForInteractionEnd()
	{
		if (!InteractionEndRequested && !HasRequiredInputAndAbleToInteract())
		{
			InteractionEndRequested = true;
		}
	}

	public virtual bool IsNotCurrentlyChargeable()
	{
		// Chargeable only while the transmitter value is inside chargeActiveRange. For example,
		// with a range of (0.2, 0.8) a value of 0.9 returns true; the base value 0 with the
		// default range of (0, 1) is chargeable.
		float transmitterData = GetTransmitterData();
		if (transmitterData < chargeActiveRange.x || transmitterData > chargeActiveRange.y)
		{
			return true;
		}
		return false;
	}

	public virtual bool InteractionIsStealingMovementInput()
	{
		return false;
	}

	/// <summary>
	/// Returns the controller's active charge, or None when it does not match the colour
	/// restriction.
	/// </summary>
	EntityComponentChargePower.Power GetValidActiveCharge()
	{
		EntityComponentChargePower.Power active = interactionController.GetActiveCharge();
		if (chargeRestriction == eChargeRestriction.BlueOnly && active != EntityComponentChargePower.Power.Blue)
		{
			active = EntityComponentChargePower.Power.None;
		}
		if (chargeRestriction == eChargeRestriction.RedOnly && active != EntityComponentChargePower.Power.Red)
		{
			active = EntityComponentChargePower.Power.None;
		}
		if (chargeRestriction == eChargeRestriction.PurpleOnly && active != EntityComponentChargePower.Power.Purple)
		{
			active = EntityComponentChargePower.Power.None;
		}

		return active;
	}

	/// <summary>
	/// Picks the charge source in order. When another interaction owns the current purple core,
	/// there is no charge. Otherwise direct contact uses the client's active charge, and failing
	/// that the conduit's blue or red connection is used.
	/// </summary>
	public virtual void UpdateChargeStatus(float elapsed)
	{
		EntityComponentChargePower.Power power = EntityComponentChargePower.Power.None;
		if (!IsNotCurrentlyChargeable())
		{
			if (PurplePowerReceiver.currentCore && PurplePowerReceiver.currentCore.optionalInteraction != this)
			{
				//Need this to avoid laggy background items also taking a charge
				power = EntityComponentChargePower.Power.None;
			}
			else if(IsUserInContactWithItem())
            {
				if (interactionController)
				{
					power = GetValidActiveCharge();

				}
			}
			else if (ourConduit != null)
			{
				if (ourConduit.isConnectedToChargeBlue)
				{
					power = EntityComponentChargePower.Power.Blue;
				}
				else if(ourConduit.isConnectedToChargeRed)
                {
					power = EntityComponentChargePower.Power.Red;
				}
				else
				{
					power = EntityComponentChargePower.Power.None;
				}
			
			}
		}
		// The conduit is written and its network refreshed only when the chosen charge changes,
		// not every frame.
		if(CurrentCharge != power)
        {
			CurrentCharge = power;
			if(ourConduit != null)
            {
				ourConduit.isConnectedToChargeBlue = power == EntityComponentChargePower.Power.Blue;
				ourConduit.isConnectedToChargeRed = power == EntityComponentChargePower.Power.Red;
				ourConduit.UpdateNetworkPowerAndChargeStatus();
			}
		}

		bool chargerLeadIsPowered = ourConduit != null && !ourConduit.isConnectedToLivePowerSource;
		if (blueChargingFX != null)
		{
			bool shouldBePlaying = power == EntityComponentChargePower.Power.Blue
				&& !chargerLeadIsPowered;
			// The play call is skipped when already playing so the effect is not restarted each
			// frame.
			if (shouldBePlaying && !blueChargingFX.isPlaying)
			{
				blueChargingFX.Play();
			}
			else if(!shouldBePlaying)
            {
				blueChargingFX.Stop();
			}
		}
		if (redChargingFX != null)
		{
			if (power == EntityComponentChargePower.Power.Red
				&& !chargerLeadIsPowered)
			{
				if (!redChargingFX.isPlaying)
				{
					redChargingFX.Play();
				}
			}
			else
			{
				redChargingFX.Stop();
			}
		}

		bool isInUse = currentClient != null;
		EntityComponentInteractionController entityComponentInteractionController = null;
		EntityComponentChargePower entityComponentChargePower = null;
		EntityComponentChargePower.State state = EntityComponentChargePower.State.None;

		// The charge state comes from the client's charge-power component in use; with no client
		// or no component, it stays None.
		if (isInUse)
		{
			entityComponentInteractionController = currentClient.cached_EntityComponentInteractionController;
			if (entityComponentInteractionController)
			{
				entityComponentChargePower = entityComponentInteractionController.GetEntityComponentChargePowerInUse();
				if (entityComponentChargePower)
				{
					state = entityComponentChargePower.CurrentState;
				}
			}
		}
		// Both timers reset to 0 when a charge starts or switches to a different state. While a
		// state is active, the finish timer is held at 0.
		if (state != EntityComponentChargePower.State.None)
		{
			if (!ChargeIsInProgress)
			{
				ChargeIsInProgress = true;
				TimeSinceChargePowerStartedUsing = 0f;
			}
			if (LastChargePowerUsed != state)
			{
				TimeSinceChargePowerStartedUsing = 0f;
			}
			LastChargePowerUsed = state;
			TimeSinceChargePowerFinishedUsing = 0f;
		}
		else
		{
			ChargeIsInProgress = false;
		}
		// Once any charge has been used, the start timer keeps growing, and the finish timer grows
		// only while no charge is active.
		if (LastChargePowerUsed != EntityComponentChargePower.State.None)
		{
			if (state == EntityComponentChargePower.State.None)
			{
				TimeSinceChargePowerFinishedUsing += elapsed;
			}
			TimeSinceChargePowerStartedUsing += elapsed;
		}
	}
	/// <summary>
	/// Both lists are filled in parallel and deduplicated on the item. Passing
	/// includeOurselves=false skips the first entry of the conduit's connection list.
	/// </summary>
	public List<CharacterItemInteractionBase> FindAllChargableItemConnected(bool includeOurselves, out List<ElectricalConduit> itemConduits)
	{
		List<CharacterItemInteractionBase> connectedItems = new List<CharacterItemInteractionBase>();
		itemConduits = new List<ElectricalConduit>();
		if (ourConduit)
		{
			List<ElectricalConduit> connectedConduits = ourConduit.FindAllSimplexConnections();
			for (int i = (includeOurselves ? 0 : 1); i < connectedConduits.Count; i++)
			{
				CharacterItemInteractionBase component = connectedConduits[i].GetComponent<CharacterItemInteractionBase>();
				if (!connectedItems.Contains(component))
				{
					connectedItems.Add(component);
					itemConduits.Add(connectedConduits[i]);
				}
			}
		}
		return connectedItems;
	}

	/// <summary>
	/// Toggles the two linked objects only when their state differs from ItemVisualsActive, then
	/// refreshes the availability objects.
	/// </summary>
	private void UpdateExtras(float elapsed)
	{
		bool itemInUse = ItemVisualsActive;

		if (enableWhenInteracting)
		{
			if (enableWhenInteracting.activeSelf != itemInUse)
			{
				enableWhenInteracting.SetActive(itemInUse);
			}
		}
		if (enableWhenNotInteracting)
		{
			if (enableWhenNotInteracting.activeSelf == itemInUse)
			{
				enableWhenNotInteracting.SetActive(!itemInUse);
			}
		}
		UpdateAvailableForUseOptions(false);
	}

	void UpdateAvailableForUseOptions(bool forceOff)
	{
		// The first object shows only when available and not in use; the second shows when either
		// holds. forceOff hides both.
		Utils.EnsureActive(enableWhenInteractionAvailableButNotInUse, !forceOff && !IsInUse && IsAvailableForUse());
		bool state = !forceOff ? (IsInUse || IsAvailableForUse()) : false;
		Utils.EnsureActive(enableWhenInteractionAvailableOrInUse, state);
	}

	void OnDisable()
	{
		UpdateAvailableForUseOptions(false);
	}

	public virtual void ShowPotential(EntityBase client)
	{
	}

	public virtual float GetTransmitterData()
	{
		return 0f;
	}

	/// <summary>
	/// Without broadcast, the received value becomes lastValueSent, so UpdateTransmitter sees no
	/// change and does not echo it back out.
	/// </summary>
	protected virtual void SetFromTransmitterData(float data, bool allowBroadcast)
	{
		if (!allowBroadcast)
		{
			lastValueSent = data;
		}
		isReceivingData = true;
	}

	protected virtual bool ShouldSendDataThisFrame
	{
		get
		{
			return IsInUse || updateSentDataThisFrame;
		}
	}

	/// <summary>
	/// With onlyTransmitDataOnFinishInteracting set, each frame of use just marks a send as
	/// pending. The first frame after use ends turns that into the one-shot flag, so exactly one
	/// send pass follows.
	/// </summary>
	protected void UpdateTransmitter()
	{
		if (ShouldSendDataThisFrame)
		{
			if (onlyTransmitDataOnFinishInteracting)
			{
				sendDataOnEndInteractionPending = true;
				updateSentDataThisFrame = false;
				return;
			}
		}
		else if (sendDataOnEndInteractionPending && !IsInUse)
		{
			sendDataOnEndInteractionPending = false;
			updateSentDataThisFrame = true;
		}
		if (!ShouldSendDataThisFrame)
		{
			return;
		}
		updateSentDataThisFrame = false;
		isReceivingData = false;
		if (sceneCommunicatorTransmitter)
		{
			float transmitterData = GetTransmitterData();
			// Transmits only when the value differs from the last one sent or received.
			if (transmitterData != lastValueSent)
			{
				sceneCommunicatorTransmitter.OnTransmit(transmitterData);
				lastValueSent = transmitterData;
			}
		}
	}
	public virtual void OnReceivedData(float value, bool force = false, bool allowBroadcast = false)
	{
		// Incoming values are ignored while a client is using the item unless the caller forces
		// them.
		if (!IsInUse || force)
		{
			SetFromTransmitterData(value, allowBroadcast);
		}
	}
	public virtual float GetValueFrom01Data(float value)
	{
		return value;
	}

	public virtual void EnsureAutoLocoDataCreated()
	{
		// Runs once after the game is ready, and is marked finished even when it exits early.
		// Items with no auto-loco style, no input, or NPC-only use get no zone.
		if (!autoLocoDataFinished && AppManagerSomerville.IsGameReady)
		{
			autoLocoDataFinished = true;
			// Dont bother setting a data link if this object is never going to be used anyway
			if (autoLocoStyle == eAutoLocoStyle.None)
            {
				return;
            }
			if (inputStyle == eUserInputStyle.ForNPCUseOnly_DEPRECATING_USE_CLIENTBASE 
				|| inputStyle == eUserInputStyle.None
				|| clientBase == eClientBase.NPCOnly)
            {
				return;
            }

			AutoLocoInteractionZone autoLocoInteractionZone = AppManagerSomerville.singleton.globalPlayerSettings.FindAutoLocoPrefab(autoLocoStyle);
			if (autoLocoInteractionZone)
			{
				AutoLocoInteractionZone autoLocoInteractionZone2 = AppManagerSomerville.Helper_SpawnMaster(autoLocoInteractionZone, transform.position, transform.rotation, transform.parent);
				autoLocoInteractionZone2.gameObject.name = $"AutoLoco-{name}";
				autoLocoInteractionZone2.interaction = this;
				// The zone's grab and charge activation flags mirror the input style: grab-based
				// styles enable grabbing, and ChargeOnly or ChargeOrGrab enable charging.
				autoLocoInteractionZone2.activeWhenPlayerGrabs = inputStyle == eUserInputStyle.GrabOnly
					|| inputStyle == eUserInputStyle.ChargeOrGrab
					|| inputStyle == eUserInputStyle.GrabToOperateChargeToChargeOnly;
				autoLocoInteractionZone2.activeWhenPlayerCharges = inputStyle == eUserInputStyle.ChargeOnly
					|| inputStyle == eUserInputStyle.ChargeOrGrab;
				GetIdealInteractionLocation(out Vector3 idealPosition, out Quaternion _);
				// Set the auto loco to look from the ideal interaction location towards our activation centre
				Vector3 v = (customActivationCentre ? customActivationCentre.position : transform.position) - idealPosition;
				v.y = 0;
				float angle = Vector3.SignedAngle(Vector3.forward, v.normalized, Vector3.up);
				autoLocoInteractionZone2.transform.rotation = Quaternion.AngleAxis(angle, Vector3.up); 
				autoLocoInteractionZone2.transform.parent = transform;
			}
		}
	}
	public enum eAutoLocoStyle
	{
		None,
		Default,
		Toddler
	}

	[Header("Do we autoloco when near this interaction?")]
	public eAutoLocoStyle autoLocoStyle;

	protected bool autoLocoDataFinished;

	/// <summary>
	/// The number of OnUpdate passes that try to snap onto a placement goal before releasing the
	/// startup freeze.
	/// </summary>
	protected int checkForPlacementGoalOnFirstUpdates = 2;
	/// <summary>
	/// Fills in a missing conduit or restrictions reference from components on the same GameObject,
	/// leaving references already set alone.
	/// </summary>
	public virtual void DoValidate()
	{
        if (!ourConduit)
		{
			ourConduit = GetComponent<ElectricalConduit>();
		}
        if (restrictions == null)
		{
			restrictions = GetComponent<InteractionDataRestrictions>();
		}
	}

	/// <summary>
	/// The base class returns null; it gives subclasses a place to supply debug text.
	/// </summary>
	public virtual string GetDebug()
	{
		string cdebug = null; 

		return cdebug;
	}
}
}
