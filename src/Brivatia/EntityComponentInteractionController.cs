/*
 * Tracks the item interactions a character is using, starts at most one new interaction per
 * update, and answers questions about how active interactions restrict movement, turning, running
 * and ladder climbing. Each OnUpdate prunes the ignore list, ends interactions that are destroyed,
 * released, disabled or ignored, then builds candidates from IntendedInteraction, lets subclasses
 * review them and starts the first that accepts the owner. Callers steer it through SetIntent,
 * StopIntent, target values and direct-control input, and the GetUserInput family turns these into
 * slide distances or rotation angles for the item in use. Two counters split active items by
 * whether they share control, and OnInteractionStart and OnInteractionEnd keep them in step with
 * allCurrentInteractions. Bone, carry-parent and aim helpers fall back to the owner's tracker
 * transform when no skeleton or bone is found.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia;

public class EntityComponentInteractionController : EntityComponent
{
	/// <summary>
	/// The base WantsToInteractWith only ever returns None or Grab.
	/// </summary>
	public enum eInteractStyle
	{
		None,
		Grab,
		ChargeBlue,
		ChargeRed,
		ChargeCombo
	}

	/// <summary>
	/// With UserPushingUp, DirectInput_GetUserInput needs primaryY above 0.5; None always counts as
	/// input.
	/// </summary>
	public enum eSecondaryInputStyle
	{
		None,
		UserPushingUp
	}

	/// <summary>
	/// Order matters: CurrentInteractionWantsLargerCollider only reads index 0. Entries can become
	/// destroyed Unity objects, so most loops truth-test each entry before using it.
	/// </summary>
	protected List<CharacterItemInteractionBase> allCurrentInteractions = new List<CharacterItemInteractionBase>();

	/// <summary>
	/// Items the character will neither start nor keep using; entries drop out once destroyed or
	/// once CanClientStopIgnoring accepts the owner.
	/// </summary>
	private List<CharacterItemInteractionBase> ignoreInteractions = new List<CharacterItemInteractionBase>();

	[Header("What style of interaction does this character have?")]
	public bool characterCanUseAnimationDrivenPickups;

	public bool characterCanUseAnimationDrivenDrag;

	public BipedSkeletonRuntimeInstance bipedSkeletonRuntimeInstance;

	private EntityComponentSimpleMover simpleMover;

	/// <summary>
	/// Active items that do not share control; while this is above zero, FindPotentialInteractions
	/// only accepts candidates with HasNoUserInputRequirement.
	/// </summary>
	protected int totalActiveItemWithInput;

	protected int totalActiveItemWithNoInput;

	/// <summary>
	/// Only one of the two timers grows in an update while the other is held at zero.
	/// </summary>
	protected float currentInteractingTime;

	protected float currentNotInteractingTime;

	protected EntityComponentPathFollower pathFollower;

	protected EntityComponentAnimatorControl animatorController;

	protected EntityComponentIKManagerBiped iKManager;

	protected EntityComponentItemController itemController;

	/// <summary>
	/// Largest step, in the item's value units, that GetUserInputRotationAngle moves toward a
	/// target value per call.
	/// </summary>
	private const float InputRotationAheadAngle = 20f;

	/// <summary>
	/// Set by SetDirectControl and cleared by DisableDirectControl; while set, the GetUserInput
	/// methods read directControlInput instead of the automatic defaults.
	/// </summary>
	private bool directControlEnabled;

	private PlayerCharacterInputState directControlInput;

	public CharacterItemInteractionBase IntendedInteraction { get; protected set; }

	/// <summary>
	/// Only the first active interaction decides; an empty list, a destroyed first entry or an item
	/// that does not ask gives false with radius 0.
	/// </summary>
	public bool CurrentInteractionWantsLargerCollider(out float newRadius)
	{
		if (allCurrentInteractions.Count > 0 && allCurrentInteractions[0] && allCurrentInteractions[0].clientUsesLargerColliderWhenInUse)
		{
			newRadius = allCurrentInteractions[0].clientRadiusWhenItemInUse;
			return true;
		}
		newRadius = 0f;
		return false;
	}

	/// <summary>
	/// DoWeIgnoreThisInteraction treats this item as ignored, so OnUpdate ends it and will not
	/// restart it until UpdateCheckOutOfRangeOfIgnoreInteractions clears it.
	/// </summary>
	public CharacterItemInteractionBase ForcedStopIntendedInteraction { get; protected set; }

	public bool HasInteractionTargetValue { get; protected set; }

	public float InteractionTargetValue { get; protected set; }

	public bool HasAimTarget { get; protected set; }

	public float AimTargetAmount { get; protected set; }

	public Vector3 AimTargetPosition { get; protected set; }

	public EntityComponentTethered tetheredComponent { get; set; }

	public EntityComponentPOIManager poiManager { get; set; }

	public bool HasBeenNoInputSinceLastInteraction { get; set; }

	public EntityComponentChargePower SharingChargePower { get; set; }

	public AutoLocoInteractionZone ActiveAutoLoco { get; set; }

	public float CurrentNotInteractingTime => currentNotInteractingTime;

	/// <summary>
	/// The base IsUnderAIControl is true, so this class reports 0.5 unless a subclass overrides the
	/// AI check.
	/// </summary>
	public virtual float HorizontalReach
	{
		get
		{
			if (!IsUnderAIControl)
			{
				return 1f;
			}
			return 0.5f;
		}
	}

	public float ShoulderHeight => 1.7f;

	/// <summary>
	/// The cached mover is what IsHandHolding consults for charge sharing.
	/// </summary>
	public override void OnOwnerInitialised(EntityBase _owner)
	{
		base.OnOwnerInitialised(_owner);
		simpleMover = owner.GetEntityComponent<EntityComponentSimpleMover>();
	}

	public void ClearForcedStopIntendedInteraction()
	{
		ForcedStopIntendedInteraction = null;
	}

	/// <summary>
	/// True for the forced-stop item or any listed item. Because Unity's equality treats null and
	/// destroyed objects as equal, a null argument counts as ignored while no forced stop is set.
	/// </summary>
	public bool DoWeIgnoreThisInteraction(CharacterItemInteractionBase interaction)
	{
		if (!(ForcedStopIntendedInteraction == interaction))
		{
			return ignoreInteractions.Contains(interaction);
		}
		return true;
	}

	public virtual float IdleInputDeadZone => 0f;

	public virtual float WalkInputDeadZone => 0f;

	public bool IsItemInteractionInProgress => allCurrentInteractions.Count > 0;

	public bool IsItemInteractionUsingInputInProgress => totalActiveItemWithInput > 0;

	/// <summary>
	/// Returns the first non-None action in list order, so an earlier interaction wins over later
	/// ones.
	/// </summary>
	public StateDrivenCharacterBase.eHighLevelAction DoesAnyActiveInteractionRequireHighLevelAction()
	{
		int count = allCurrentInteractions.Count;
		for (int i = 0; i < count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
			if (characterItemInteractionBase && characterItemInteractionBase.ControlsUsersHighLevelAction() != StateDrivenCharacterBase.eHighLevelAction.None)
			{
				return characterItemInteractionBase.ControlsUsersHighLevelAction();
			}
		}
		return StateDrivenCharacterBase.eHighLevelAction.None;
	}

	/// <summary>
	/// A single active interaction that refuses is enough to block the turn.
	/// </summary>
	public bool DoesAnyActiveInteractionPreventTurnAround()
	{
		int count = allCurrentInteractions.Count;
		for (int i = 0; i < count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
			if (characterItemInteractionBase && !characterItemInteractionBase.AllowUserTurnAround())
			{
				return true;
			}
		}
		return false;
	}

	public bool DoesAnyActiveInteractionPreventMovement()
	{
		CharacterItemInteractionBase firstItem;
		return DoesAnyActiveInteractionPreventMovement(out firstItem);
	}

	/// <summary>
	/// firstItem is the earliest blocking interaction in list order, or null when nothing blocks.
	/// </summary>
	public bool DoesAnyActiveInteractionPreventMovement(out CharacterItemInteractionBase firstItem)
	{
		int count = allCurrentInteractions.Count;
		for (int i = 0; i < count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
			if (characterItemInteractionBase && !characterItemInteractionBase.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround))
			{
				firstItem = characterItemInteractionBase;
				return true;
			}
		}
		firstItem = null;
		return false;
	}

	public bool DoesAnyActiveInteractionPreventRunning()
	{
		int count = allCurrentInteractions.Count;
		for (int i = 0; i < count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
			if (characterItemInteractionBase && !characterItemInteractionBase.IsActionAllowed(PlayerStatus.ePlayerAction.RunWhenInsideAndOutside))
			{
				return true;
			}
		}
		return false;
	}

	public bool DoesAnyActiveInteractionPrevent180()
	{
		int count = allCurrentInteractions.Count;
		for (int i = 0; i < count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
			if (characterItemInteractionBase && !characterItemInteractionBase.Is180Allowed)
			{
				return true;
			}
		}
		return false;
	}

	public bool DoesAnyActiveInteractionUseIK
	{
		get
		{
			int count = allCurrentInteractions.Count;
			for (int i = 0; i < count; i++)
			{
				CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
				if (characterItemInteractionBase && characterItemInteractionBase.IsUsingIK)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Sibling components are looked up only while a field is still null, so references already
	/// assigned, for example in the inspector, are kept; the skeleton is searched among the owner's
	/// children.
	/// </summary>
	public override void OnReset()
	{
		base.OnReset();
		HasBeenNoInputSinceLastInteraction = false;
		if (pathFollower == null)
		{
			pathFollower = owner.GetEntityComponent<EntityComponentPathFollower>();
		}
		if (animatorController == null)
		{
			animatorController = owner.GetEntityComponent<EntityComponentAnimatorControl>();
		}
		if (iKManager == null)
		{
			iKManager = owner.GetEntityComponent<EntityComponentIKManagerBiped>();
		}
		if (itemController == null)
		{
			itemController = owner.GetEntityComponent<EntityComponentItemController>();
		}
		if (bipedSkeletonRuntimeInstance == null)
		{
			bipedSkeletonRuntimeInstance = owner.GetComponentInChildren<BipedSkeletonRuntimeInstance>();
		}
		if (tetheredComponent == null)
		{
			tetheredComponent = owner.GetEntityComponent<EntityComponentTethered>();
		}
		if (poiManager == null)
		{
			poiManager = owner.GetEntityComponent<EntityComponentPOIManager>();
		}
	}

	/// <summary>
	/// Indices are gathered in ascending order and removed from the highest down so earlier
	/// removals do not shift pending ones; for indices {1, 3}, index 3 goes first, then 1.
	/// </summary>
	private void UpdateCheckOutOfRangeOfIgnoreInteractions(float elapsed)
	{
		List<int> list = new List<int>();
		for (int i = 0; i < ignoreInteractions.Count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = ignoreInteractions[i];
			if (characterItemInteractionBase == null)
			{
				list.Add(i);
			}
			else if (characterItemInteractionBase.CanClientStopIgnoring(owner))
			{
				list.Add(i);
			}
		}
		for (int j = 0; j < list.Count; j++)
		{
			int index = list[list.Count - j - 1];
			ignoreInteractions.RemoveAt(index);
		}
		// A forced stop is released when its item is disabled, or when it is no longer active and
		// the item agrees the owner may stop ignoring it.
		if (ForcedStopIntendedInteraction)
		{
			if (!ForcedStopIntendedInteraction.isActiveAndEnabled)
			{
				ForcedStopIntendedInteraction = null;
			}
			else if (!allCurrentInteractions.Contains(ForcedStopIntendedInteraction) && ForcedStopIntendedInteraction.CanClientStopIgnoring(owner))
			{
				ForcedStopIntendedInteraction = null;
			}
		}
	}

	/// <summary>
	/// Order matters: ignore state is refreshed before ending interactions, and stale ones are
	/// ended before new candidates are searched, so the non-sharing counter used by
	/// FindPotentialInteractions is current.
	/// </summary>
	public override void OnUpdate(float elapsed)
	{
		UpdateCheckOutOfRangeOfIgnoreInteractions(elapsed);
		if (IsItemInteractionInProgress)
		{
			currentInteractingTime += elapsed;
			currentNotInteractingTime = 0f;
		}
		else
		{
			currentInteractingTime = 0f;
			currentNotInteractingTime += elapsed;
		}
		// Items to end are collected first because OnInteractionEnd removes from
		// allCurrentInteractions, and removing while indexing the list would skip entries.
		List<CharacterItemInteractionBase> list = new List<CharacterItemInteractionBase>();
		int count = allCurrentInteractions.Count;
		for (int i = 0; i < count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
			// Unity's == null is also true for destroyed objects, which then take the destroyed
			// branch of OnInteractionEnd.
			if (characterItemInteractionBase == null || !characterItemInteractionBase.InUseBy(owner) || !characterItemInteractionBase.isActiveAndEnabled || DoWeIgnoreThisInteraction(characterItemInteractionBase))
			{
				list.Add(characterItemInteractionBase);
			}
		}
		foreach (CharacterItemInteractionBase item in list)
		{
			OnInteractionEnd(item);
		}
		// ReviewPotentialInteractions is a hook that may change the list before selection; the
		// base version leaves it as is.
		List<CharacterItemInteractionBase> potentialInteractions = FindPotentialInteractions();
		ReviewPotentialInteractions(potentialInteractions);
		if (potentialInteractions.Count > 0)
		{
			CharacterItemInteractionBase chosenInteraction = null;
			// Candidates were screened with CanClientInteract(owner, true); here the stricter
			// false form decides, and only the first passing one starts.
			for (int j = 0; j < potentialInteractions.Count; j++)
			{
				CharacterItemInteractionBase candidate = potentialInteractions[j];
				if (candidate && candidate.CanClientInteract(owner, false))
				{
					chosenInteraction = candidate;
					break;
				}
			}
			if (chosenInteraction != null)
			{
				OnInteractionStart(chosenInteraction);
			}
		}
		// The aim is pushed every update; with no aim target the amount sent is 0 while the last
		// position is still passed.
		if (iKManager)
		{
			iKManager.SetDesiredAim(HasAimTarget ? AimTargetAmount : 0f);
			iKManager.SetAimTargetPosition(AimTargetPosition);
		}
	}

	public void SetDirectControl(PlayerCharacterInputState primaryInput)
	{
		directControlEnabled = true;
		directControlInput = primaryInput;
	}

	public void DisableDirectControl()
	{
		directControlEnabled = false;
	}

	public virtual void ReviewPotentialInteractions(List<CharacterItemInteractionBase> potentialInteractions)
	{
	}

	/// <summary>
	/// Which counter is incremented depends on ItemCanShareControlWithOthers, and OnInteractionEnd
	/// must undo the same one; POI is disabled before the item itself is notified.
	/// </summary>
	public virtual void OnInteractionStart(CharacterItemInteractionBase item)
	{
		allCurrentInteractions.Add(item);
		if (item.ItemCanShareControlWithOthers)
		{
			totalActiveItemWithNoInput++;
		}
		else
		{
			totalActiveItemWithInput++;
		}
		if (poiManager && item.disableAllPOI)
		{
			poiManager.ExternallyDisabled = true;
		}
		item.OnInteractionStart(owner);
	}

	public virtual void OnInteractionEnd(CharacterItemInteractionBase item)
	{
		// A destroyed item still gets removed, and its counters and POI state are rolled back too.
		if (item)
		{
			// Ending a non-sharing item also records that input has been released, for
			// HasBeenNoInputSinceLastInteraction.
			if (item.ItemCanShareControlWithOthers)
			{
				totalActiveItemWithNoInput--;
			}
			else
			{
				totalActiveItemWithInput--;
				HasBeenNoInputSinceLastInteraction = true;
			}
			if (poiManager && item.disableAllPOI)
			{
				poiManager.ExternallyDisabled = false;
			}
		}
		else if ((object)item != null)
		{
			// The destroyed item's flag cannot be used to pick a counter, so both counters are
			// rebuilt; RecountActiveItems skips entries that fail the truth test, so the item
			// being ended is not counted.
			RecountActiveItems();
			if (poiManager && item.disableAllPOI)
			{
				poiManager.ExternallyDisabled = false;
			}
		}
		allCurrentInteractions.Remove(item);
	}

	/// <summary>
	/// Counts only live entries. Example: totalActiveItemWithInput was 2 and one live non-sharing
	/// item remains, so withInput is 1, the release flag is set and the counter becomes 1.
	/// </summary>
	private void RecountActiveItems()
	{
		int withInput = 0;
		int withNoInput = 0;
		foreach (CharacterItemInteractionBase active in allCurrentInteractions)
		{
			if (!active)
			{
				continue;
			}
			if (active.ItemCanShareControlWithOthers)
			{
				withNoInput++;
			}
			else
			{
				withInput++;
			}
		}
		if (withInput < totalActiveItemWithInput)
		{
			HasBeenNoInputSinceLastInteraction = true;
		}
		totalActiveItemWithInput = withInput;
		totalActiveItemWithNoInput = withNoInput;
	}

	/// <summary>
	/// Returns the controller's own list, so a caller that changes it changes the controller's
	/// state.
	/// </summary>
	public List<CharacterItemInteractionBase> GetAllCurrentInteractions()
	{
		return allCurrentInteractions;
	}

	/// <summary>
	/// The base version only considers IntendedInteraction; it qualifies if it needs no user input
	/// or no non-sharing item is active, and it accepts the owner. Only characters not under AI
	/// control get the ShowPotential highlight.
	/// </summary>
	public virtual List<CharacterItemInteractionBase> FindPotentialInteractions()
	{
		List<CharacterItemInteractionBase> potentialInteractions = new List<CharacterItemInteractionBase>();
		List<CharacterItemInteractionBase> candidates = new List<CharacterItemInteractionBase>();
		if (IntendedInteraction)
		{
			candidates.Add(IntendedInteraction);
		}
		for (int i = 0; i < candidates.Count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = candidates[i];
			if (characterItemInteractionBase && (characterItemInteractionBase.HasNoUserInputRequirement || totalActiveItemWithInput == 0) && characterItemInteractionBase.CanClientInteract(owner, true))
			{
				if (!IsUnderAIControl)
				{
					characterItemInteractionBase.ShowPotential(owner);
				}
				potentialInteractions.Add(characterItemInteractionBase);
			}
		}
		return potentialInteractions;
	}

	/// <summary>
	/// Defaults to true, which also sets the base HorizontalReach and suppresses ShowPotential.
	/// </summary>
	public virtual bool IsUnderAIControl => true;

	public virtual bool IsMovementDisabled()
	{
		foreach (CharacterItemInteractionBase allCurrentInteraction in allCurrentInteractions)
		{
			if (!allCurrentInteraction.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Stops at the first fully used simple carry and returns that carry's restriction flag; later
	/// carries are not checked.
	/// </summary>
	public virtual bool IsInteractionPreventingClimbLadder()
	{
		foreach (CharacterItemInteractionBase allCurrentInteraction in allCurrentInteractions)
		{
			if (allCurrentInteraction.ItemFullyInUse && allCurrentInteraction is CharacterItemInteractionSimpleCarry)
			{
				CharacterItemInteractionSimpleCarry characterItemInteractionSimpleCarry = (CharacterItemInteractionSimpleCarry)allCurrentInteraction;
				if (characterItemInteractionSimpleCarry)
				{
					return characterItemInteractionSimpleCarry.playerRestrictions.HasFlag(CharacterItemInteractionSimpleCarry.eCarryRestrictions.PreventsClimbingLadder);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// With no active interactions every action is allowed.
	/// </summary>
	public virtual bool IsActionAllowed(PlayerStatus.ePlayerAction action)
	{
		foreach (CharacterItemInteractionBase allCurrentInteraction in allCurrentInteractions)
		{
			if (!allCurrentInteraction.IsActionAllowed(action))
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Ignored targets are refused and the old intent stays; a null target passes the check and
	/// clears the intent.
	/// </summary>
	public void SetIntent(CharacterItemInteractionBase targetInteraction)
	{
		if (targetInteraction && ignoreInteractions.Contains(targetInteraction))
		{
			return;
		}
		IntendedInteraction = targetInteraction;
	}

	/// <summary>
	/// Only values in [0, 1] enable the target; for example 1.5 or -1 is stored but leaves
	/// HasInteractionTargetValue false, which makes a negative value a way to clear the target.
	/// </summary>
	public void SetInteractionTargetValue(float newTargetValue)
	{
		HasInteractionTargetValue = newTargetValue >= 0f && newTargetValue <= 1f;
		InteractionTargetValue = newTargetValue;
	}

	/// <summary>
	/// Uses exact float comparison, so the target counts as remaining until the transmitter reports
	/// exactly that value.
	/// </summary>
	public bool HasRemainingInteractionTarget()
	{
		if (IntendedInteraction && HasInteractionTargetValue && IntendedInteraction.GetTransmitterData() != InteractionTargetValue)
		{
			return true;
		}
		return false;
	}

	public bool IsUsingInteractionThatStealsMovementInput()
	{
		int count = allCurrentInteractions.Count;
		for (int i = 0; i < count; i++)
		{
			CharacterItemInteractionBase characterItemInteractionBase = allCurrentInteractions[i];
			if (characterItemInteractionBase && characterItemInteractionBase.InteractionIsStealingMovementInput())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The intent is cleared only if it matches; if the item is still in use by the owner it
	/// becomes the forced stop, so the next OnUpdate ends it.
	/// </summary>
	public void StopIntent(CharacterItemInteractionBase targetInteraction)
	{
		if (IntendedInteraction == targetInteraction)
		{
			IntendedInteraction = null;
			HasInteractionTargetValue = false;
		}
		if (targetInteraction && targetInteraction.InUseBy(owner))
		{
			ForcedStopIntendedInteraction = targetInteraction;
		}
	}

	/// <summary>
	/// Has no effect while an intent is set.
	/// </summary>
	public void ForceStopInteracting(CharacterItemInteractionBase interactionToStop)
	{
		if (IntendedInteraction == null)
		{
			ForcedStopIntendedInteraction = interactionToStop;
		}
	}

	public void StopIntentAny()
	{
		IntendedInteraction = null;
		HasInteractionTargetValue = false;
	}

	/// <summary>
	/// The base HasOwnChargePower returns null, so this falls back to SharingChargePower; the
	/// result of HasOwnChargePower is only truth-tested, and the owner's cached component is what
	/// is returned.
	/// </summary>
	public EntityComponentChargePower GetEntityComponentChargePowerInUse()
	{
		if (HasOwnChargePower())
		{
			return owner.cached_EntityComponentChargePower;
		}
		return SharingChargePower;
	}

	public virtual EntityComponentChargePower HasOwnChargePower()
	{
		return null;
	}

	private bool IsHandHolding()
	{
		return simpleMover && simpleMover.CurrentlyLockedToPartnerHandHold;
	}

	/// <summary>
	/// Sharing is recorded only while hand-holding; otherwise it is cleared.
	/// </summary>
	public virtual void SetSharingCharge(EntityComponentChargePower otherPower)
	{
		SharingChargePower = (IsHandHolding() ? otherPower : null);
	}

	/// <summary>
	/// The shared power counts only while the hand-hold is still locked.
	/// </summary>
	public virtual EntityComponentChargePower.Power GetActiveCharge()
	{
		if (SharingChargePower && IsHandHolding())
		{
			return SharingChargePower.currentPower;
		}
		return EntityComponentChargePower.Power.None;
	}

	/// <summary>
	/// An item in use by this character is chargeable unless it says otherwise; any other item is
	/// chargeable when its conduit connects to either charge colour.
	/// </summary>
	public bool IsItemInUseAndChargable(CharacterItemInteractionBase interactionItem)
	{
		if (interactionItem && IsItemInUseByCharacter(interactionItem))
		{
			return !interactionItem.IsNotCurrentlyChargeable();
		}
		if (interactionItem.ourConduit && (interactionItem.ourConduit.isConnectedToChargeBlue || interactionItem.ourConduit.isConnectedToChargeRed))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// ignoreWhenJustCharging does not change the base result.
	/// </summary>
	public virtual eInteractStyle WantsToInteractWith(CharacterItemInteractionBase item, bool ignoreWhenJustCharging = false)
	{
		if (IntendedInteraction == item && !DoWeIgnoreThisInteraction(item))
		{
			return eInteractStyle.Grab;
		}
		return eInteractStyle.None;
	}

	public virtual bool IsDoing180()
	{
		return false;
	}

	/// <summary>
	/// Automatic operation is on whenever direct control is off.
	/// </summary>
	public virtual bool IsAutoOperateActive(CharacterItemInteractionBase item)
	{
		return !directControlEnabled;
	}

	/// <summary>
	/// An item that started past halfway is operated back toward its low end.
	/// </summary>
	private bool IsDefaultOperationDirectionReverse(CharacterItemInteractionBase item)
	{
		if (item)
		{
			return item.ValueOnInteractionStart > 0.5f;
		}
		return false;
	}

	public virtual bool HasMovementInput()
	{
		return false;
	}

	public bool DirectInput_GetUserInput(PlayerCharacterInputState input, eSecondaryInputStyle style)
	{
		if (style == eSecondaryInputStyle.UserPushingUp)
		{
			return input.primaryY > 0.5f;
		}
		return true;
	}

	/// <summary>
	/// The dominant axis of the slide axis picks the stick component: X reads primaryX, while Y and
	/// Z both read primaryY, negated when that axis component is negative. The result is clamped to
	/// [-1, 1] and optionally reversed. Example: axis (0, 0, -1) with primaryY 0.8 gives -0.8, and
	/// 0.8 when reversed.
	/// </summary>
	public bool DirectInput_GetUserInput(PlayerCharacterInputState input, CharacterItemInteractionBase item, ref float distance, Vector3 cameraAlignedSlideAxis, bool reverseInput)
	{
		int majorAxis = Utils.GetMajorAxis(cameraAlignedSlideAxis);
		switch (majorAxis)
		{
		case 0:
		{
			float inputX = input.primaryX;
			distance = ((!(cameraAlignedSlideAxis.x < 0f)) ? inputX : (0f - inputX));
			break;
		}
		case 1:
		{
			float inputY = input.primaryY;
			distance = ((!(cameraAlignedSlideAxis.y < 0f)) ? inputY : (0f - inputY));
			break;
		}
		case 2:
		{
			float inputZ = input.primaryY;
			distance = ((!(cameraAlignedSlideAxis.z < 0f)) ? inputZ : (0f - inputZ));
			break;
		}
		}
		if (distance > 1f)
		{
			distance = 1f;
		}
		if (distance < -1f)
		{
			distance = -1f;
		}
		if (reverseInput)
		{
			distance = 0f - distance;
		}
		// Automatic operation overrides whatever the stick gave with full forward travel.
		if (IsAutoOperateActive(item))
		{
			distance = 1f;
		}
		return Mathf.Abs(distance) > 0f;
	}

	/// <summary>
	/// Automatic operation turns 45 more each call. Otherwise the result equals -yaw modulo 360 but
	/// lies within 180 of -currentValue, so the item turns the short way: currentValue 170 and yaw
	/// -170 give -170 + DeltaAngle(-170, 170) = -170 - 20 = -190.
	/// </summary>
	public bool DirectInput_GetUserInputRotationAngle(PlayerCharacterInputState input, CharacterItemInteractionBase item, ref float angle, float currentValue)
	{
		if (IsAutoOperateActive(item))
		{
			angle -= 45f;
			return true;
		}
		if (input.GetYawPrimaryMovementDirection(out var yaw))
		{
			angle = 0f - currentValue + Mathf.DeltaAngle(0f - currentValue, 0f - yaw);
			return true;
		}
		return false;
	}

	public bool DirectInput_GetUserInputPrimaryRotationAngle(PlayerCharacterInputState input, ref float angle)
	{
		if (input.GetYawPrimaryMovementDirection(out var yaw))
		{
			angle = yaw;
			return true;
		}
		return false;
	}

	public bool DirectInput_GetUserInputSecondaryRotationAngle(PlayerCharacterInputState input, ref float angle)
	{
		if (input.GetYawSecondaryMovementDirection(out var yaw))
		{
			angle = yaw;
			return true;
		}
		return false;
	}

	/// <summary>
	/// aim is written even with no movement; the return value alone says whether there is stick
	/// input.
	/// </summary>
	public bool DirectInput_GetUserInputAim2D(PlayerCharacterInputState input, ref Vector2 aim)
	{
		aim.x = input.primaryX;
		aim.y = input.primaryY;
		return input.movement3dMagnitude > 0f;
	}

	/// <summary>
	/// X and Z come from camera-aligned movement while Y takes the raw primary Y.
	/// </summary>
	public bool DirectInput_GetUserInputCameraAlignedAim2D(PlayerCharacterInputState input, ref Vector3 aim)
	{
		aim.x = input.cameraAligned2dMovementX;
		aim.y = input.primaryY;
		aim.z = input.cameraAligned2dMovementZ;
		return input.movement3dMagnitude > 0f;
	}

	/// <summary>
	/// Without direct control the input always counts as held.
	/// </summary>
	public virtual bool GetUserInput(eSecondaryInputStyle style)
	{
		if (directControlEnabled)
		{
			return DirectInput_GetUserInput(directControlInput, style);
		}
		return true;
	}

	/// <summary>
	/// Priority is target value, then direct input, then automatic full travel of -1 or 1 chosen by
	/// the item's starting value; with a target, distance is the 0 to 1 target itself.
	/// </summary>
	public virtual bool GetUserInput(CharacterItemInteractionBase item, ref float distance, Vector3 cameraAlignedSlideAxis, bool reverseInput)
	{
		if (HasInteractionTargetValue)
		{
			distance = InteractionTargetValue;
		}
		else
		{
			if (directControlEnabled)
			{
				return DirectInput_GetUserInput(directControlInput, item, ref distance, cameraAlignedSlideAxis, reverseInput);
			}
			if (IsDefaultOperationDirectionReverse(item))
			{
				distance = -1f;
			}
			else
			{
				distance = 1f;
			}
		}
		return true;
	}

	/// <summary>
	/// With a target, b is 20 as a fraction of the item's full range, and the current fraction
	/// moves toward the target by at most b. Example: full range 180 gives b of about 0.111, so a
	/// fraction of 0.2 aiming for 0.8 becomes about 0.311, and angle is the negative of the item's
	/// value at that fraction. Without a target or direct control the angle is set 45 past the
	/// current value.
	/// </summary>
	public virtual bool GetUserInputRotationAngle(CharacterItemInteractionBase item, ref float angle, float currentValue)
	{
		if (HasInteractionTargetValue)
		{
			float fullRange = item.GetValueFrom01Data(1f);
			float b = InputRotationAheadAngle / fullRange;
			float value01 = item.GetTransmitterData();
			if (InteractionTargetValue != value01)
			{
				value01 = ((!(InteractionTargetValue > value01)) ? Mathf.Max(value01 - b, InteractionTargetValue) : Mathf.Min(value01 + b, InteractionTargetValue));
			}
			angle = 0f - item.GetValueFrom01Data(value01);
		}
		else
		{
			if (directControlEnabled)
			{
				return DirectInput_GetUserInputRotationAngle(directControlInput, item, ref angle, currentValue);
			}
			if (IsDefaultOperationDirectionReverse(item))
			{
				angle = 0f - currentValue + 45f;
			}
			else
			{
				angle = 0f - currentValue - 45f;
			}
		}
		return true;
	}

	/// <summary>
	/// Direct control overrides any target angle, and then the result depends only on whether the
	/// stick gives a yaw.
	/// </summary>
	public virtual bool GetUserInputPrimaryRotationAngle(ref float angle)
	{
		if (HasInteractionTargetValue)
		{
			angle = InteractionTargetValue;
		}
		if (directControlEnabled)
		{
			return DirectInput_GetUserInputPrimaryRotationAngle(directControlInput, ref angle);
		}
		return HasInteractionTargetValue;
	}

	public virtual bool GetUserInputSecondaryRotationAngle(ref float angle)
	{
		return false;
	}

	public virtual bool GetUserInputAim2D(ref Vector2 aim)
	{
		return false;
	}

	public virtual bool GetUserInputCameraAlignedAim2D(ref Vector3 aim)
	{
		return false;
	}

	/// <summary>
	/// Only the flag is cleared; InteractionTargetValue keeps its last value.
	/// </summary>
	public void RemoveTargetValue()
	{
		HasInteractionTargetValue = false;
	}

	public virtual bool IsAbleToInteract()
	{
		return true;
	}

	public virtual float GetAnimationFacingYaw()
	{
		return OwnerPositionTracker.eulerAngles.y;
	}

	/// <summary>
	/// Both vectors are flattened onto the ground plane; a negative signed angle about up means the
	/// target is to the owner's left. A target straight ahead or behind gives false.
	/// </summary>
	public bool UseLeftHandedIKPose(Vector3 target)
	{
		Vector3 from = target - OwnerPositionTracker.position;
		from.y = 0f;
		Vector3 forward = OwnerPositionTracker.forward;
		forward.y = 0f;
		return Vector3.SignedAngle(forward, from, Vector3.up) < 0f;
	}

	public virtual void RequestCrouch(float crouch)
	{
	}

	/// <summary>
	/// Outputs are zero and null when no path follower is present or it is not following.
	/// </summary>
	public bool IsRestrictedToPathOrZone(out Vector3 forward, out PathBase path)
	{
		if (pathFollower && pathFollower.IsFollowingPathOrZoneCentre)
		{
			forward = pathFollower.currentPathFacing;
			path = pathFollower.GetCurrentPath();
			return true;
		}
		forward = Vector3.zero;
		path = null;
		return false;
	}

	public virtual bool IsItemInUseByCharacter(CharacterItemInteractionBase item)
	{
		return allCurrentInteractions.Contains(item);
	}

	/// <summary>
	/// Items are appended without clearing the list, so the result is also true if the caller's
	/// list already held items.
	/// </summary>
	public virtual bool GetItemsOfTypeInUseByCharacter<T>(ref List<T> items) where T : CharacterItemInteractionBase
	{
		for (int i = 0; i < allCurrentInteractions.Count; i++)
		{
			if (allCurrentInteractions[i] is T)
			{
				items.Add(allCurrentInteractions[i] as T);
			}
		}
		return items.Count > 0;
	}

	public virtual void SetItemEnergyUseRate(float rate)
	{
	}

	public virtual void SetSpeedLimitHeavyItemInUse()
	{
	}

	public virtual Animator GetAnimator()
	{
		if (!animatorController)
		{
			return null;
		}
		return animatorController.animator;
	}

	public virtual void UpdateAnimVars(StateDrivenCharacterAnimatorVars vars)
	{
		for (int i = 0; i < allCurrentInteractions.Count; i++)
		{
			allCurrentInteractions[i].UpdateAnimVars(vars);
		}
	}

	/// <summary>
	/// Falls back to the owner's tracker object when there is no skeleton or the bone is missing.
	/// </summary>
	public virtual GameObject GetCarryParent(BipedSkeletonDefinition.eBone optionalBone)
	{
		if (bipedSkeletonRuntimeInstance)
		{
			GameObject bone = bipedSkeletonRuntimeInstance.GetBone(optionalBone);
			if (bone)
			{
				return bone;
			}
		}
		return OwnerPositionTracker.gameObject;
	}

	public virtual bool HasOverrideCarryPosition(out Vector3 worldPosition, out Quaternion worldRotation)
	{
		worldPosition = Vector3.zero;
		worldRotation = Quaternion.identity;
		return false;
	}

	public virtual bool HasSkeleton => bipedSkeletonRuntimeInstance != null;

	public virtual GameObject GetBone(BipedSkeletonDefinition.eBone bone, bool postMissingWarning = false)
	{
		if (bipedSkeletonRuntimeInstance)
		{
			return bipedSkeletonRuntimeInstance.GetBone(bone, postMissingWarning);
		}
		return null;
	}

	/// <summary>
	/// On fallback the tracker pose is written and false is returned, so callers can tell that no
	/// bone pose was read.
	/// </summary>
	public virtual bool GetBonePreIK(BipedSkeletonDefinition.eBone bone, ref Vector3 worldPosition, ref Quaternion worldRotation)
	{
		if (bipedSkeletonRuntimeInstance)
		{
			return bipedSkeletonRuntimeInstance.GetBonePreIK(bone, ref worldPosition, ref worldRotation);
		}
		worldPosition = OwnerPositionTracker.position;
		worldRotation = OwnerPositionTracker.rotation;
		return false;
	}

	public virtual bool GetBonePreIK(BipedSkeletonDefinition.eBone bone, ref Vector3 worldPosition)
	{
		if (bipedSkeletonRuntimeInstance)
		{
			return bipedSkeletonRuntimeInstance.GetBonePreIK(bone, ref worldPosition);
		}
		worldPosition = OwnerPositionTracker.position;
		return false;
	}

	public void SetLookTarget(GameObject target)
	{
		iKManager.RequestLookAtTarget(target);
	}

	/// <summary>
	/// Any positive amount turns the aim on; OnUpdate forwards the amount to the IK manager.
	/// </summary>
	public void SetAimTarget(float amount, Vector3 target)
	{
		HasAimTarget = amount > 0f;
		AimTargetAmount = amount;
		AimTargetPosition = target;
	}

	/// <summary>
	/// The amount is always 1; when inactive, OnUpdate sends 0 regardless of the amount.
	/// </summary>
	public void SetAimTarget(bool active, Vector3 target)
	{
		HasAimTarget = active;
		AimTargetAmount = 1f;
		AimTargetPosition = target;
	}

	/// <summary>
	/// Returns true only when the list actually changed.
	/// </summary>
	public bool SetInteractionIgnore(CharacterItemInteractionBase interaction, bool ignore)
	{
		if (ignore)
		{
			if (!ignoreInteractions.Contains(interaction))
			{
				ignoreInteractions.Add(interaction);
				return true;
			}
		}
		else if (ignoreInteractions.Contains(interaction))
		{
			ignoreInteractions.Remove(interaction);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Every active interaction is marked ignored, so the next OnUpdate ends them all and none
	/// restarts until the ignore is lifted.
	/// </summary>
	public void IgnoreCurrentInteractions()
	{
		int ignoredCount = 0;
		for (int i = 0; i < allCurrentInteractions.Count; i++)
		{
			ignoredCount += (SetInteractionIgnore(allCurrentInteractions[i], ignore: true) ? 1 : 0);
		}
	}

	public void ClearAllIgnoreInteractions()
	{
		ignoreInteractions.Clear();
	}

	public virtual bool HasInventory => itemController != null;

	/// <summary>
	/// The inventory is looked up on each access by the owner's assetTagID through the app-wide
	/// game item manager.
	/// </summary>
	public virtual GameItemInventory Inventory
	{
		get
		{
			if (HasInventory)
			{
				return AppManagerSomerville.singleton.gameStatus.gameItemManager.GetInventory(owner.assetTagID);
			}
			return null;
		}
	}

	public bool IsInventoryItemInUse(GameItemDefinition inventoryItem)
	{
		foreach (CharacterItemInteractionBase allCurrentInteraction in allCurrentInteractions)
		{
			if (allCurrentInteraction.linkToInventoryItem == inventoryItem)
			{
				return true;
			}
		}
		return false;
	}
}
