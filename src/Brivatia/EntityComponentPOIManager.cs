using System.Collections.Generic;
using UnityEngine;
using Cinemachine;
using brivatia;
using Brivatia;

namespace brivatia
{

/// <summary>
/// Per-emotion animator layer; layerIndex is resolved from layerName at initialisation and weights
/// are eased by SmoothDamp.
/// </summary>
[System.Serializable]
public class POIAnimLayer
{
	// these animation variables now live on state driven characters, with name, weight, velocity, layer index etc exposed;
	// should use animator.SetLayerWeight(state.layerIndex == -1 ? 1.0f : state.currentWeight) to set layer weight
	// (eventually just use EntityComponentAnimationLayers to do that)
	public POIBase.eEmotionType emotionPOIType;
	public string layerName;

	public EntityComponentAnimationLayers.eState animLayer;
	[UnityEngine.HideInInspector]
	public int layerIndex;

	[UnityEngine.HideInInspector]
	public float currentWeight;
	[UnityEngine.HideInInspector]
	public float currentVelocity;
	[UnityEngine.HideInInspector]
	public float wantedWeight;
	public float transitionInPeriod = 0.2f;
	public float transitionOutPeriod = 0.2f;
}

/// <summary>
/// entity component for managing active POIs containing processing memory and emotions, etc
/// </summary>
public class EntityComponentPOIManager : EntityComponent
{
	/// <summary>
	/// Each frame this gathers active POIs the character can sense, picks one to look or aim at for
	/// a random span, remembers looked-at POIs so they are skipped until forgotten, and eases
	/// emotion layer weights.
	/// </summary>
	[Header("Ignore look/aim POI's that are too close")]
	public float ignorePOIThisClose = 0.3f;

	// these variable control the IK components and therefore the animator vars for poi yaw and pitch
	[Header("These variable control the animator vars for poi yaw and pitch")]
	public Vector3 headPositionForPOI = new Vector3(0, 1.6f, 0);

	public float poiFacingAngleLerpRate = 360f;

	public EntityComponentInteractionController interactionController;

	/// <summary>
	/// The number of POIs to remember before overflowing
	/// </summary>
	[Header("Memory", order = 0)]
	[InspectorNote("How many POIs should be remembered by this character? (Older POIs will be pushed out)", order = 1)]
	[InspectorName("POIs To Remember")]
	public int poisToRememberCount = 32;
	
	/// <summary>
	/// merged settings of components that define emotional responses, colouring layer, etc...;
	/// move these to state driven character components?
	/// </summary>
	public EntityComponentAnimationLayers animationLayers;
	public EntityComponentSimpleMover simpleMover;

	public POIManager poiManager;
	public POIBase.eCharacter character;

	/// <summary>
	/// access to the IK manager = how we affect the look target
	/// </summary>
	EntityComponentIKManagerBase ikManagerBase;
	EntityComponentTimelineUser timelineUser;

	/// <summary>
	/// default values for POIs across priorities, as defined on the settings asset file (can also be set per POI instance)
	/// </summary>
	GlobalPlayerSettings playerSettings;

	[NonReorderable]
	public List<POIAnimLayer> poiEmotionLayerLists;

	// should these just all sit on the state driven character?
	[Header("Do we want to try updating a lerping looker prototype ...")]
	public LerpingLooker lerpingLookerTest;

	List<POIMemoryInfo> memorisedPOIs;

	// debug POI direction
	LineRenderer debugPOILineRenderer;
	Vector3 sensorPosition;
	Vector3 sensorForward;

	/// <summary>
	/// Acquired angles for finding POIs and IK.
	/// </summary>
	float targetPOIYaw; // from <-90 to 90
	float targetPOIPitch;

	float attentionTimer = 0f; // reset every time a poi is looked at; used to determine when it is time to look away and take a 'break'

	// current attention span state for current POI
	float currentAttentionSpan = 0f;

	// livedata
	bool emotionScaredActive = false;
	float emotionScared;

	/// <summary>
	/// extra manipulation
	/// </summary>
	float lookAboutScale = 1.0f;

    /// <summary>
    /// Actual angles used for animation blend trees
    /// </summary>
    public float currentPOIYaw { get; set; }

	public float currentPOIPitch { get; set; }

	/// <summary>
	/// will disable spotting of any POI (for when IK is being controlled elsewhere)
	/// </summary>
	public bool ExternallyDisabled { get; set; }

	/// <summary>
	/// Reused every frame to avoid allocations; both are cleared at the start of GatherPOIs.
	/// </summary>
	private List<RelevantPOIInfo> _visuallyRelevantPOIs = new List<RelevantPOIInfo>(16);
	private List<RelevantPOIInfo> emotionallyRelevantPOIs = new List<RelevantPOIInfo>(16);

	bool IsPOIMemorised(POIBase poi)
	{
		bool found = false;
		for (int i = 0; i < memorisedPOIs.Count && !found; i++)
		{
			found = memorisedPOIs[i].poi == poi;
		}
		return found;
	}

	// attentionState
	private eAttentionState _attentionState; // is actively looking at a POI? Being distracted?

	/// <summary>
	/// Changing to a different state resets timeInState, which UpdateAimTarget uses to delay
	/// aiming.
	/// </summary>
	private eAttentionState attentionState
	{
		get
		{
			return _attentionState;
		}
		set
		{
			if (_attentionState != value)
			{
				timeInState = 0.0f;
			}

			_attentionState = value;
		}
	}

	float timeInState = 0.0f;

	/// <summary>
	/// the active attention targets which are in the immediate vicinity
	/// </summary>
	public List<RelevantPOIInfo> visuallyRelevantPOIs { get { return _visuallyRelevantPOIs; } }

    /// <summary>
    /// current POI target
    /// </summary>
    POIBase _lookTargetPOI;

	public POIBase lookTargetPOI {
		get {
			return _lookTargetPOI;
		}
		// Snapshots the outgoing POI's position and ease settings so aiming can ease out toward
		// where it was after it is gone.
		private set {
			previousLookTargetPOI = _lookTargetPOI;

			// memorize previous POI actual position, so that it is possible to aim at it still after it has gone stale?
			// this way the aiming stuff can be done relative to a given point in space which will allow a delayed ease out
			// instead needing to parameterize the whole relationship??
			if (_lookTargetPOI)
			{
				previousPOIPosition = _lookTargetPOI.GetPOILocation();
				previousPOIAimDeactivateEase = _lookTargetPOI.aimDeactivateEase;
				previousPOIAimDeactivateTime = _lookTargetPOI.aimDeactivateTime;
				previousAimTargetPosition = currentAimTargetPosition;
			}

			_lookTargetPOI = value;

			// dodgy?
			if (_lookTargetPOI && _lookTargetPOI.isAimAt && previousLookTargetPOI && previousLookTargetPOI.isAimAt)
				aimTargetAmount = 0.0f;
		}
	}

	public POIBase previousLookTargetPOI { get; private set; }

	Vector3 previousPOIPosition;
	float previousPOIAimDeactivateTime;
	EaseTypes previousPOIAimDeactivateEase;

	bool lookTargetHasChanged = false;

	Vector3 previousAimTargetPosition;
	Vector3 currentAimTargetPosition;
	float lookTargetAmount;
	float aimTargetAmount;

	public override void OnOwnerInitialised(EntityBase _owner)
	{
		base.OnOwnerInitialised(_owner);

		ikManagerBase = owner.GetEntityComponent<EntityComponentIKManagerBase>();

		timelineUser = owner.GetEntityComponent<EntityComponentTimelineUser>();
		stateDrivenCharacterBase = transform.parent.GetComponentInChildren<StateDrivenCharacterBase>();

		poiManager = AppManagerSomerville.singleton.gameSettings.worldManager.poiManager;
		playerSettings = AppManagerSomerville.singleton.globalPlayerSettings;

		interactionController = _owner.GetEntityComponent<EntityComponentInteractionController>();
		animationLayers = _owner.GetEntityComponent<EntityComponentAnimationLayers>();
		simpleMover = _owner.GetEntityComponent<EntityComponentSimpleMover>();

		// Capacity is used later as the memory limit, so the list must not be created any other
		// way.
		memorisedPOIs = new List<POIMemoryInfo>(poisToRememberCount);

		animator = _owner.GetComponentInChildren<Animator>();
		if (null != poiEmotionLayerLists && null != animator)
		{
			foreach (POIAnimLayer layer in poiEmotionLayerLists)
			{
				// Layers whose name is not found keep an index that the weight updates skip, since
				// they only touch indices above zero.
				layer.layerIndex = SomervilleUtils.AnimatorGetLayerIndex(animator, layer.layerName);
			}
		}
	}

	void UpdateCurrentPOIAngles(float elapsed)
	{
		currentPOIYaw = targetPOIYaw;

		currentPOIPitch = targetPOIPitch;
	}

	Animator animator = null;
	StateDrivenCharacterBase stateDrivenCharacterBase = null;

	void UpdateSensorTransform()
	{
		if (ikManagerBase)
		{
			ikManagerBase.GetLookSensorTransform(out sensorPosition, out sensorForward);
		}
		else
		{
			// just assume the sensor transform is right where this call is being issued from? This could happen in simple cases I guess, but if
			// there's no IK manager, probably more likely that something's not been properly set up ahead...
			sensorPosition = headPositionForPOI + OwnerPositionTracker.position;
			sensorForward = OwnerPositionTracker.forward;
		}
	}

	[System.Serializable]
	struct POIMemoryInfo
	{
		public POIMemoryInfo(POIBase _poi)
		{
			poi = _poi;
			time = 0f;
		}

		public POIBase poi { get; private set; }
		public float time { get; private set; }

		public void Update(float elapsed)
		{
			time += elapsed;
		}
	}

	public struct RelevantPOIInfo
	{
		public RelevantPOIInfo(POIBase _poi, float _distance, float _amount) 
		{
			poi = _poi;
			distance = _distance;
			amount = _amount;
		}

		public POIBase poi { get; private set; }
		public float distance { get; private set; }
		public float amount { get; private set; }
	}

	void GatherPOIs()
	{
		// fetch relevant POIs
		List<POIBase> activePOIs = poiManager.ActiveItems;
		_visuallyRelevantPOIs.Clear();
		emotionallyRelevantPOIs.Clear();

		// abort updating POI if headControl has forbidden it (i.e. when playing a dialogue clip)
		if (null != simpleMover && simpleMover.DisableHeadTurning())
		{
			return;
		}

		// POIs with isLookAt are only considered at or above the best priority seen so far; a
		// higher priority clears the list, so only the top priority remains. Non-look POIs bypass
		// this check and can still add emotion entries.
		POIBase.ePriority highestPriority = POIBase.ePriority.Low;
		bool pendingRootMotionYaw = stateDrivenCharacterBase ? stateDrivenCharacterBase.IsPendingRootMotionYaw : false;

		for (int i = 0; i < activePOIs.Count; i++)
		{
			POIBase poi = activePOIs[i];

			if (!timelineUser || !timelineUser.IsInActiveTimeline || timelineUser.POIAllowedDuringTimeline)
			{ 
				// must be active, be a POI type, match a character, and pass balance test
				if (!this.ExternallyDisabled &&
					poi.IsActive &&
					!poi.hasNoType &&
					!poi.hasNoCharacter &&
					((poi.character != POIBase.eCharacter.None && character != POIBase.eCharacter.None && poi.character.HasFlag(character)) ||
					 (poi.character.HasFlag(POIBase.eCharacter.Player) && AppManagerSomerville.Helper_PlayerEntity != GetOwner())) && // all entities can notice the player.
					(!pendingRootMotionYaw || !poi.ignorePOIDuring180) // ignore POIs if we've called a 180 anim and we wish to sim them doing it.
					)
				{
					// Memorised POIs are skipped entirely, for looking and emotion alike, until
					// they are forgotten.
					if (!IsPOIMemorised(poi))
					{
						POIBase.ePriority priority = poi.priority;
						if (!poi.isLookAt || priority >= highestPriority)
						{
							float distanceSensored;
							float amount;

							if (!poi.hasNoType && poi.IsTriggered(sensorPosition, sensorForward, out distanceSensored, out amount))
							{
								// add it to look at POIs
								if (poi.isLookAt && distanceSensored > poi.ignoreWhenThisClose)
								{
									// crappy; get the POIs with the highest priority that are in list
									if (priority > highestPriority)
									{
										highestPriority = priority;
										_visuallyRelevantPOIs.Clear();
									}

									_visuallyRelevantPOIs.Add(new RelevantPOIInfo(poi, distanceSensored, amount));
								}

								if (poi.isEmotionEffector)
								{
									// add it to emotion changing POIs
									emotionallyRelevantPOIs.Add(new RelevantPOIInfo(poi, distanceSensored, amount));
								}
							}
						}
					}
				}
			}
		}
	}

	POILookSettingsData GetLookSettingsData(POIBase poi)
	{
		// Indexed by priority value, so the settings array must have an entry for every priority.
		POILookSettingsData settings = playerSettings.poiSettingsArray[(int)poi.priority].lookSettings;
		if (poi.overrideLookTimes)
			settings = poi.lookTimes;

		return settings;
	}

	void ResetAttentionTimerFromLookTarget()
	{
		// set looking duration
		if (lookTargetPOI)
		{
			var lookSettingsData = GetLookSettingsData(lookTargetPOI);

			if (attentionState == eAttentionState.IgnoringPois)
			{
				ResetAttentionTimer(lookSettingsData.ignorePOIPeriodRange.x, lookSettingsData.ignorePOIPeriodRange.y);
			}
			else
			{
				ResetAttentionTimer(lookSettingsData.stareAtPOIPeriodRange.x, lookSettingsData.stareAtPOIPeriodRange.y);
			}
		}
	}

	void ResetAttentionTimer(float minAttentionSpan, float maxAttentionSpan)
	{
		// reset engage timer
		attentionTimer = 0.0f;
		// Example: a stare range of (2, 5) gives a span anywhere from 2 to 5 seconds.
		currentAttentionSpan = UnityEngine.Random.Range(minAttentionSpan, maxAttentionSpan);
	}

	void SelectRandomNewTargetPOI(IList<RelevantPOIInfo> potentialPOIs, bool allowIgnoreState)
	{
		if (potentialPOIs.Count > 0)
		{
			// A start of -1 gives one extra outcome meaning look away; with 3 candidates that is a
			// 1 in 4 chance of ignoring.
			int index = UnityEngine.Random.Range(allowIgnoreState ? -1 : 0, potentialPOIs.Count);
			if (index >= 0)
			{
				lookTargetHasChanged = true;
				lookTargetPOI = potentialPOIs[index].poi;
				attentionState = eAttentionState.LookingAtPoi;
			}
			else
			{
				attentionState = eAttentionState.IgnoringPois;
			}
		}
	}

	// desired angles are taken from this
	void SelectLookTargetPOI()
	{
		// do not target a POI which is not visually relevant to the character... ?
		if (_visuallyRelevantPOIs.Count == 0)
		{
			// Clearing the target counts as a change so the old POI can be memorised.
			if (lookTargetPOI != null)
				lookTargetHasChanged = true;

			lookTargetPOI = null;
			attentionState = eAttentionState.NotInterested;
		}

		switch (attentionState)
		{
			case eAttentionState.NotInterested:
				if (_visuallyRelevantPOIs.Count > 0)
				{
					// select a random POI to look at, unless attention timer has passed a max attention time, then restart engage timeout
					SelectRandomNewTargetPOI(_visuallyRelevantPOIs, false);
					ResetAttentionTimerFromLookTarget();
				}
				break;
			case eAttentionState.LookingAtPoi:

				float amt = 1.0f;
				float distSens;
				// amt stays 1 when there is no target, since IsTriggered is never called then.
				bool isVis = lookTargetPOI && lookTargetPOI.IsTriggered(sensorPosition, sensorForward, out distSens, out amt);
				lookTargetAmount = amt; // keep track of look at target amt for IK calc

				bool higherPriorityPOIAvailable = false;
				bool currentPOIVisible = false;
				if (lookTargetPOI)
				{
					for (int i = 0; i < _visuallyRelevantPOIs.Count; i++)
					{
						if (_visuallyRelevantPOIs[i].poi.priority > lookTargetPOI.priority)
							higherPriorityPOIAvailable = true;

						if (_visuallyRelevantPOIs[i].poi == lookTargetPOI)
							currentPOIVisible = true;
					}
				}

				// Check for forced switching
				if (higherPriorityPOIAvailable || !currentPOIVisible || attentionTimer >= currentAttentionSpan || !isVis)
				{
					bool allowIgnoreState = true;
					for (int i = 0; i < _visuallyRelevantPOIs.Count; i++)
					{
						if (!_visuallyRelevantPOIs[i].poi.allowLookAway)
						{
							// Any relevant POI that forbids looking away removes the ignore option
							// for all of them.
							allowIgnoreState = false;
							break;
						}
					}

					RelevantPOIInfo targetInfo = _visuallyRelevantPOIs.Find((RelevantPOIInfo info) => info.poi == lookTargetPOI);
					// The current target is taken out so the random pick chooses a different one,
					// then put back so the list stays complete for later steps this frame.
					if (_visuallyRelevantPOIs.RemoveAll((RelevantPOIInfo info) => info.poi == lookTargetPOI) > 0)
					{
						// If current POI wasn't excluded by the above filter
						attentionState = allowIgnoreState ? eAttentionState.IgnoringPois : eAttentionState.LookingAtPoi;
						SelectRandomNewTargetPOI(_visuallyRelevantPOIs, allowIgnoreState); // select a random POI to look at (excluding current POI)
						_visuallyRelevantPOIs.Add(targetInfo); // put current poi back in
					}
					else
					{
						SelectRandomNewTargetPOI(_visuallyRelevantPOIs, allowIgnoreState); // select a random POI to look at
					}

					ResetAttentionTimerFromLookTarget(); // restart attention timeout
				}
				break;
			case eAttentionState.IgnoringPois:
				if (attentionTimer >= currentAttentionSpan)
				{
					// select a random POI to look at, unless attention timer has passed a max attention time, then restart engage timeout
					SelectRandomNewTargetPOI(_visuallyRelevantPOIs, false);
					ResetAttentionTimerFromLookTarget();
				}
				break;
		}
	}

	void UpdatePOIMemory(float elapsed)
	{
		// update memories
		for (int i = 0; i < memorisedPOIs.Count; i++)
		{
			POIMemoryInfo poiInfo = memorisedPOIs[i];

			poiInfo.Update(elapsed);
			// Writes the updated copy back, as the struct is a value type.
			memorisedPOIs[i] = poiInfo;

			if (memorisedPOIs[i].poi.memoryType == POIBase.eMemoryType.ForgetAfterTime)
			{
				if (memorisedPOIs[i].time >= memorisedPOIs[i].poi.memoryTime)
				{
					// forget about all these indices and start over
					memorisedPOIs.RemoveAt(i--);
					continue;
				}
			}

			if (memorisedPOIs[i].poi.memoryType == POIBase.eMemoryType.ForgetAfterLeavingArea)
			{
				if (!memorisedPOIs[i].poi.zone.IsInside(sensorPosition))
				{
					// Sensor position is the test point, so memory clears once the character's
					// sensor leaves the POI's zone.
					memorisedPOIs.RemoveAt(i--);
				}
			}
		}

		// add last tracked poi to memory
		if (lookTargetHasChanged && previousLookTargetPOI && previousLookTargetPOI != lookTargetPOI && previousLookTargetPOI.isMemorable && !IsPOIMemorised(previousLookTargetPOI))
		{
			// remove first item on memory if it's at capacity
			if (memorisedPOIs.Count == memorisedPOIs.Capacity)
			{
				memorisedPOIs.RemoveAt(0);
			}

			memorisedPOIs.Add(new POIMemoryInfo(previousLookTargetPOI));
		}
	}

	void UpdateEmotionalState()
	{
		float wantedEmotionScared = 0f;

		// reset raw emotional values
		foreach (POIAnimLayer layer in poiEmotionLayerLists)
		{
			layer.wantedWeight = 0f;
		}

		if (emotionallyRelevantPOIs.Count > 0)
		{
			for (int i = 0; i < emotionallyRelevantPOIs.Count; i++)
			{
				RelevantPOIInfo info = emotionallyRelevantPOIs[i];

				// normalized emotion effector weight
				float emotionWeight = Utils.RangeToRange(info.distance, info.poi.emotionEffectRange.x, info.poi.emotionEffectRange.y, info.amount, 0f);

                // calculate a specific emotion type (i.e. fear intensity)
                float emotionTypeRaw;
				if (info.poi.emotionType == POIBase.eEmotionType.Scared)
				{
					// Takes the max with the scared value so far, but that value stays zero, so
					// each scared POI only competes through the layer max below.
					emotionTypeRaw = Mathf.Max(info.poi.emotionEffectScared * emotionWeight, wantedEmotionScared);
				}
				else
				{
					emotionTypeRaw = info.poi.emotionWeight * emotionWeight;
				}

				// set wanted weight for associated emotion layer
				foreach (POIAnimLayer layer in poiEmotionLayerLists)
				{
					// The break means only the first layer matching an emotion type receives its
					// weight.
					if (layer.emotionPOIType == info.poi.emotionType && layer.layerIndex > 0)
					{
						layer.wantedWeight = Mathf.Max(layer.wantedWeight, emotionTypeRaw);
						break;
					}
				}
			}
		}

		// Always zero, so the player's scared status is only written once, when emotionScared
		// first changes back to zero.
		float avgScared = 0.0f;

		if (emotionScared != avgScared)
		{
			AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.emotionScared = avgScared;
		}

		emotionScared = avgScared;

		// calculate final animation layer weights for each type of emotion
		foreach (POIAnimLayer anim in poiEmotionLayerLists)
		{
			if (anim.layerIndex > 0) // update once we've got the main emotion layer index; default is -1.
			{
				// ease each emotion layer
				float rate = anim.currentWeight <= anim.wantedWeight ? anim.transitionInPeriod : anim.transitionOutPeriod;
				anim.currentWeight = Mathf.SmoothDamp(anim.currentWeight, anim.wantedWeight, ref anim.currentVelocity, rate);

				// Layers with no state mapping go directly to the animator; the rest route through
				// the animation layers component.
				if (null == animationLayers || anim.animLayer == EntityComponentAnimationLayers.eState.None)
					animator.SetLayerWeight(anim.layerIndex, Mathf.Clamp01(anim.currentWeight));
				else
					animationLayers.SetStateFromPOI(anim.animLayer, Mathf.Clamp01(anim.currentWeight));
			}
		}
	}

	public bool GetCurrentPOILook(out Transform target)
	{
		// determine whether there's something interesting to look at
		if (lookTargetPOI && attentionState == eAttentionState.LookingAtPoi)
		{
			target = lookTargetPOI.transform;
			return true;
		}

		target = null;
		return false;
	}

	void UpdateIkLookTargets()
	{
		// determine whether there's something interesting to look at
		if (lookTargetPOI && attentionState == eAttentionState.LookingAtPoi)
		{
			// live tracking of look direction

			Vector3 target = lookTargetPOI.GetPOILocation();
			Vector3 origin = sensorPosition; // one of these will be sufficient and less attention-grabby than using the full head transform

			if (HelperEditorSettings.DebugShowLivePOI)
				DebugManager.DrawArrow(origin, target, Color.white);

			// calculate desired angles here
			Vector3 direction = target - origin;
			Vector3 planeDir = new Vector3(direction.x, 0, direction.z);

			// desired pitch and yaw
			// pitch and yaw in one dimension each range from -90 to 90. Restrict to something narrower for something less inhuman?
			// look direction relative to character's intended forward
			targetPOIYaw = Vector3.SignedAngle(OwnerPositionTracker.forward, planeDir, Vector3.up);
			float magXZ = new Vector2(direction.x, direction.z).magnitude;
			// Example: a target 1 up and 1 across gives a pitch of 45 degrees.
			targetPOIPitch = Mathf.Atan2(direction.y, magXZ) * Mathf.Rad2Deg;

			// set up IK Target for gaze above all other things
			if (ikManagerBase)
			{
				ikManagerBase.SetFromLookTargetPOI(lookTargetPOI, lookTargetAmount);
			}
		}
		else
		{
			// rest head angles
			targetPOIPitch = 0.0f;
			targetPOIYaw = 0.0f;
		}
	}

	void UpdateAimTarget(float elapsed)
	{
		// shortcut out if interaction controller does not exist
		if (interactionController == null)
			return;

		// track last amount
		float currentAmt = aimTargetAmount;

		// determine whether there's something interesting to look at
		if (lookTargetPOI && lookTargetPOI.isAimAt)
		{
			// test timer so we don't accidentally trip it off
			if (timeInState > lookTargetPOI.timeBeforeAimStarts)
			{
				// Example: aimActivateTime 0.5 at 60 fps adds about 0.033 a frame, reaching full
				// aim in half a second.
				aimTargetAmount = Mathf.Clamp01(aimTargetAmount + (elapsed / lookTargetPOI.aimActivateTime));
				currentAmt = Ease.GetValue(lookTargetPOI.aimActivateEase, aimTargetAmount);
				// Aim is held at zero unless an item interaction is in progress, and never exceeds
				// how strongly the target is sensed.
				float amt = interactionController.IsItemInteractionInProgress ? Mathf.Min(currentAmt, lookTargetAmount) : 0.0f;
				currentAimTargetPosition = Vector3.Lerp(previousAimTargetPosition, lookTargetPOI.GetPOILocation(), amt);
				interactionController.SetAimTarget(amt, currentAimTargetPosition);
			}
			else
			{
				// Before aim starts on a new target, the previous target's aim eases out toward
				// its stored position.
				aimTargetAmount = Mathf.Clamp01(aimTargetAmount - (elapsed / previousPOIAimDeactivateTime));
				currentAmt = Ease.GetValue(previousPOIAimDeactivateEase, aimTargetAmount);
				if (aimTargetAmount > 0.0f && interactionController.IsItemInteractionInProgress)
				{
					currentAimTargetPosition = previousPOIPosition;
					interactionController.SetAimTarget(currentAmt, currentAimTargetPosition);
				}
				else
				{
					interactionController.SetAimTarget(false, currentAimTargetPosition);
				}
			}
		}
		else
		{
			// do a weird easeOut?
			aimTargetAmount = Mathf.Clamp01(aimTargetAmount - (elapsed / previousPOIAimDeactivateTime));
			currentAmt = Ease.GetValue(previousPOIAimDeactivateEase, aimTargetAmount);

			if (aimTargetAmount > 0.0f && interactionController.IsItemInteractionInProgress)
			{
				// set item target to previous position
				currentAimTargetPosition = previousPOIPosition;
				interactionController.SetAimTarget(currentAmt, currentAimTargetPosition);
			}
			else
			{
				interactionController.SetAimTarget(false, currentAimTargetPosition);
			}
		}
	}

	public override void OnUpdate(float elapsed)
	{
		base.OnUpdate(elapsed);

		// Both timers advance before selection so the span and state checks see this frame's time.
		attentionTimer += elapsed;
		timeInState += elapsed;

		// assume not changed
		lookTargetHasChanged = false;

		// get the transform for the sensor around which POI's can be sensed
		UpdateSensorTransform();

		// gather all POIs being sensed by triggering volume
		GatherPOIs();

		// select a target POI and calculate animation angles (pitch, yaw etc)
		SelectLookTargetPOI();

		UpdatePOIMemory(elapsed);

		// set/update IK targets for now
		UpdateIkLookTargets();

		UpdateAimTarget(elapsed);

		// update values to be piped into the animator
		UpdateCurrentPOIAngles(elapsed);

		UpdateEmotionalState();

		// draw debug gizmos for now to illustrate POIs
		DebugDrawPOIs();

		// lerping looker test
		if (null != lerpingLookerTest)
		{
			Transform target;
			if (GetCurrentPOILook(out target))
				lerpingLookerTest.SetTarget(target);
			else
				lerpingLookerTest.SetTarget(null);
		}
	}

	private void OnDrawGizmos()
	{
		if (!HelperEditorSettings.DebugShowLivePOI)
		{
			return;
		}

		// now loop thru memory items and draw them
		if (memorisedPOIs == null)
		{
			return;
		}

		foreach (POIMemoryInfo memory in memorisedPOIs)
		{
			if (memory.poi)
			{
				float alpha = 1.0f;
				if (memory.poi.memoryType == POIBase.eMemoryType.ForgetAfterTime)
				{
					alpha = 1.0f - Mathf.Clamp01(memory.time / memory.poi.memoryTime);
				}
				Gizmos.color = Utils.MakeColor(Color.Lerp(Color.red, Color.white, 0.5f), alpha);
				Gizmos.DrawSphere(memory.poi.transform.position, 0.2f);
			}
		}
	}

	void DebugDrawPOIs()
	{
		// drawing a line to the looked at target POIs
		if (HelperEditorSettings.DebugShowLivePOI && null == debugPOILineRenderer)
		{
			// Created lazily once debug display is turned on, and then only enabled or disabled.
			debugPOILineRenderer = gameObject.AddComponent<LineRenderer>();
			Material lineMaterial = DebugTrailMaker.CreateNewMaterial(new Color(0f, 0f, 1f, 0.125f));
			debugPOILineRenderer.material = lineMaterial;
			debugPOILineRenderer.startWidth = 0.05f;
		}

		if (debugPOILineRenderer)
		{
			bool show = false;

			if (HelperEditorSettings.DebugShowLivePOI && AppManagerSomerville.NoActiveDebugEntityOrItIsMe(owner) &&
				null != lookTargetPOI && attentionState == eAttentionState.LookingAtPoi)
			{
				Vector3 target = lookTargetPOI.GetPOILocation();
				Vector3 origin = sensorPosition;
				debugPOILineRenderer.SetPositions(new[] { origin, target });
				show = true;
			}

			debugPOILineRenderer.enabled = show;
		}

		// To aid debug, loop thru visible POIs and draw their bounds
		if (HelperEditorSettings.DebugShowLivePOI)
		{
			// loop through
			foreach (RelevantPOIInfo poiInfo in _visuallyRelevantPOIs)
			{
				if (poiInfo.poi.IsActive)
				{
					float scl = poiManager.debugScale;
					scl += 0.5f * AppManagerSomerville.DebugThrobValue;

					// if this POI is not the target and we're in the middle of a throb, skip it
					// always show if the POI is the current target
					if ((poiInfo.poi != lookTargetPOI) && (AppManagerSomerville.DebugThrobValue < 0.5f))
						continue;

					GizmoDrawing gizmoDrawing = DebugManager.singleton.gizmoPOIEyeBall;

					// aimAt draws a diamond instead (different drawing function for it)
					if (poiInfo.poi.isAimAt)
						gizmoDrawing = DebugManager.singleton.gizmoPOIAimAndLookAt;

					if (gizmoDrawing)
						gizmoDrawing.OnDraw(poiInfo.poi.GetPOILocation(), Quaternion.identity, scl);
				}
			}
		}
	}

	public override bool GetDebug(out string text)
	{
		text = string.Empty;

		// states
		text += string.Format("{0}:{1}s (x{2})", UnityUtils.AddRichTextColourTag(attentionState.ToString(), Color.green), (int)timeInState, _visuallyRelevantPOIs.Count);

		if (attentionState == eAttentionState.LookingAtPoi)
		{
			text += string.Format("{0}",
					(_lookTargetPOI ? UnityUtils.AddRichTextColourTag(_lookTargetPOI.name, Color.cyan) : "!POI N/A!")
					);
		}

		// livedata
		if (emotionScaredActive)
		{
			text += string.Format("Scared:{0}% LookAboutScale(X{1}) ", (int)(emotionScared * 100), (int)lookAboutScale);
		}

		// add to debug list
		if (!string.IsNullOrEmpty(text))
		{
			text = string.Format("POI:{0}", text);
			return true;
		}

		return false;
	}

	/// <summary>
	/// NotInterested means nothing relevant is sensed, LookingAtPoi has a target, and IgnoringPois
	/// is a timed look-away.
	/// </summary>
	private enum eAttentionState
	{
		NotInterested = 0,
		LookingAtPoi = 1,
		IgnoringPois = 2,
	}
}

}
