/*
 * Runs a world-space prompt that the InGamePromptManager drives. Its own Update only registers it
 * with the manager, retrying each frame until a manager exists, and then disables itself; from
 * then on the manager calls OnUpdate from its LateUpdate. OnUpdate resolves the linked
 * interaction, runs UpdateActiveState until IsFinished is set, adds to the active time, and shows
 * or hides the visual object. UpdateActiveState applies an activation rule while inactive and a
 * deactivation rule while active. It also applies hide-range and climb checks that switch the
 * prompt off without finishing it. SetState is the single point of transition: it resets
 * per-activation state and can mark the prompt finished, after which the manager drops it.
 */
using UnityEngine;

public class InGamePromptBase : MonoBehaviour
{
    /// <summary>
    /// When true, the prompt position and its icon follow the player instead of this transform.
    /// </summary>
    public bool positionRelativeToPlayer = false;

    /// <summary>
    /// Checked only while inactive: a mismatched or missing player blocks activation but never
    /// switches an already active prompt off.
    /// </summary>
    public AssetTagID specificPlayerOnly;

    [Header("This is the object with TextMeshPro components that shows the prompt")]
    public GameObject enabledWhenActive;

    /// <summary>
    /// None makes UsesIcon return false, so the manager hides the 2D icon canvas for this prompt.
    /// </summary>
    public InGamePromptManager.ePromptType __iconStyle = InGamePromptManager.ePromptType.Interact;
    public Vector3 _iconOffset = new Vector3(0, 1, 0);

    public enum eActivationStyle
    {
        ActiveWhenEnabled,
        ActiveWhenPlayerComesInRange,
        ActiveWhenPlayerEntersActivationZone,

        WhenPlayerInteracts,

        WhenVaultOrMantelAhead,
    }

    public enum eDeactivationStyle
    {
        OnDisabled,
        OnTimer,
        OnPlayerEntersDeactivationZone,
        WhenPlayerGoesOutOfRange,

        WhenInterationCompleted,
        WhenInterationInUse,
        WhenInterationUsedAndReleased,

        WhenPlayerPerformsAnyClimbAction,

        WhenPlayerCharges,
        WhenPlayerChargesRedBust,
    }


    [Header("Activation")]
    public eActivationStyle activationStyle = eActivationStyle.ActiveWhenPlayerComesInRange;
    public float activationRange = 2.0f;

    [ConditionalHide("activationStyle", (int)eActivationStyle.ActiveWhenPlayerEntersActivationZone)]
    public ZoneBase activationZone;

    /// <summary>
    /// Applies only with ActiveWhenPlayerComesInRange and only when it exceeds activationRange;
    /// reaching it switches the prompt off without finishing it, so the prompt can show again.
    /// </summary>
    public float hideRange = 3.0f;

    [Header("Deactivation")]
    public eDeactivationStyle deactivationStyle = eDeactivationStyle.OnTimer;
    [ConditionalHide("deactivationStyle", (int)eDeactivationStyle.OnTimer)]
    public float timeLimit = 0.0f;

    [ConditionalHide("deactivationStyle", (int)eDeactivationStyle.WhenPlayerGoesOutOfRange)]
    public float deactivationRange = 4.0f;

    [ConditionalHide("deactivationStyle", (int)eDeactivationStyle.OnPlayerEntersDeactivationZone)]
    public ZoneBase deactivationZone;

    /// <summary>
    /// When false, no deactivation sets IsFinished, so the prompt can cycle on and off
    /// indefinitely.
    /// </summary>
    public bool disableAfterUse = true;

    [Header("Ignore prompt if starting at or after reload point?")]
    public GameProgressionReloadPoint ignoreAfterReloadPoint;

    [Header("Extras")]
    public UnityEngine.Object interaction;


    [ConditionalHide("activationStyle", (int) eActivationStyle.WhenPlayerInteracts)]
    public float delayAfterInteraction = 0;


    public bool IsActive { get; protected set; }
    public bool IsFinished { get; protected set; }

    private bool isRegistered = false;
    /// <summary>
    /// Ensures the reload-point test runs a single time rather than every update.
    /// </summary>
    private bool CheckedReloadPoint { get; set; } = false;

    /// <summary>
    /// Seconds spent active since the last activation; OnUpdate advances it and the OnTimer rule
    /// reads it.
    /// </summary>
    private float activeTimer = 0;

    CharacterItemInteractionBase _interaction;
    /// <summary>
    /// Latched once the player starts using the interaction during this activation; cleared on each
    /// activation; needed by WhenInterationUsedAndReleased.
    /// </summary>
    bool interactionHasBeenUsed;

    private Vector3 OurPosition
    {
        get
        {
            if(positionRelativeToPlayer && AppManagerSomerville.Helper_PlayerEntity)
            {
                return AppManagerSomerville.Helper_PlayerEntity.WorldPosition;
            }
            return transform.position;
        }
    }

    /// <summary>
    /// Always writes the icon's world position through the ref, even when it returns false because
    /// the style is None.
    /// </summary>
    public bool UsesIcon(ref Vector3 world)
    {
        world = OurPosition + _iconOffset;
        return  __iconStyle != InGamePromptManager.ePromptType.None;    
    }

    /// <summary>
    /// A prompt can be IsActive yet not displayed: it is hidden while gameplay is paused or until
    /// the screen fade has completely finished.
    /// </summary>
    public bool IsDisplayed()
    {
        if (!AppManagerSomerville.singleton || AppManagerSomerville.singleton.IsGamePlayPaused)
        {
            return false;
        }

        var appMan = AppManagerSomerville.singleton;
        if (!appMan.screenFadeManager.IsCompletelyFadedIn())
        {
            return false;
        }

        return IsActive;
    }

    /// <summary>
    /// Does nothing unless the state actually changes. canFinish is false for the hide-range, climb
    /// and reload-point transitions so they don't count as use. Example: active to inactive with
    /// canFinish and disableAfterUse both true sets IsFinished, and the manager removes the prompt
    /// in the same LateUpdate pass.
    /// </summary>
    private void SetState(bool active, bool canFinish = true)
    {
        if (IsActive != active)
        {
            if (active == false && canFinish && disableAfterUse)
            {
                IsFinished = true;
            }

            IsActive = active;
            if (IsActive)
            {
                interactionHasBeenUsed = false;
                activeTimer = 0;
            }

            UpdateVisuals();
        }
    }

    private void UpdateActiveState()
    {
        // If the game is not ready yet, the check is deferred to a later update.
        if (AppManagerSomerville.IsGameReady && ignoreAfterReloadPoint && !CheckedReloadPoint)
        {
            CheckedReloadPoint = true;

            if (AppManagerSomerville.singleton.IsPastReloadPoint(ignoreAfterReloadPoint))
            {
                SetState(false, false);
                // Needed because SetState(false, false) never sets IsFinished, and a prompt that
                // was never active doesn't change state at all.
                IsFinished = true;
                return;
            }
        }

        bool okGetPlayer = AppManagerSomerville.IsGameAndMainPlayerReady && AppManagerSomerville.Helper_PlayerEntity;

        // Vector3.zero stands in when there is no player; each distance or zone test that uses it
        // also requires okGetPlayer.
        Vector3 playerPos = okGetPlayer ? AppManagerSomerville.Helper_PlayerEntity.WorldPosition : Vector3.zero;


        Vector3 toPlayerDir = OurPosition - playerPos;
        // Activation range is horizontal only. Example: prompt at (0,5,0) and player at (1,0,0)
        // give sqrMagnitude 1, inside an activationRange of 2. The hide-range check below uses
        // full 3D distance instead.
        toPlayerDir.y = 0;

        bool isNotCorrectPlayer = false;
        if (specificPlayerOnly != null)
        {
            isNotCorrectPlayer = !okGetPlayer || AppManagerSomerville.Helper_PlayerEntity.assetTagID != specificPlayerOnly;
        }


        EntityComponentFeatureDetector climbFeature = null;
        if (okGetPlayer)
        {
            climbFeature = AppManagerSomerville.Helper_PlayerEntity.GetEntityComponent<EntityComponentFeatureDetector>();
        }


        if (!IsActive)
        {
            //Set active
            if (isNotCorrectPlayer || InGamePromptManager.AnyPromptsActive())
            {
                //no go
            }

            else
            {
                switch (activationStyle)
                {
                    case eActivationStyle.ActiveWhenEnabled:
                        SetState(true);
                        break;

                    case eActivationStyle.ActiveWhenPlayerComesInRange:
                        // Compares squared distances; a range of 2 compares against 4.
                        if (okGetPlayer && toPlayerDir.sqrMagnitude < (activationRange * activationRange))
                        {
                            bool canStart = true;
                            // With a linked interaction, starting is blocked when it is disabled,
                            // or when it is unavailable and not already being used by the player.
                            if (_interaction)
                            {
                                if (_interaction.IsDisabled)
                                {
                                    canStart = false;
                                }
                                else if (!_interaction.IsAvailableForUse() && !_interaction.IsInUseByPlayer)
                                {
                                    canStart = false;
                                }
                            }
                            if (canStart) 
                            {
                                SetState(true);
                            }
                        }
                        break;

                    case eActivationStyle.ActiveWhenPlayerEntersActivationZone:
                        if (okGetPlayer && activationZone && activationZone.IsInside(playerPos))
                        {
                            SetState(true);
                        }
                        break;

                    case eActivationStyle.WhenPlayerInteracts:
                        if(AvailableInteractionUsedWithDelay())
                        {
                            SetState(true);
                        }
                        break;

                    case eActivationStyle.WhenVaultOrMantelAhead:
                        // Once the player has performed a vault or mantel, this style never
                        // activates again.
                        if(climbFeature && !climbFeature.PlayerHasPerformedVaultOrMantelFlag)
                        {
                            if(climbFeature.IsVaultOrMantelAhead())
                            {
                                SetState(true);
                            }
                        }
                        break;
                }
                
            }
        }
        else
        {
            // Latched before the switch so the used-and-released rule can see that use happened
            // during this activation.
            if (!interactionHasBeenUsed && _interaction && _interaction.IsInUseByPlayer)
            {
                interactionHasBeenUsed = true;
            }

            //Set inactive
            switch (deactivationStyle)
            {

                case eDeactivationStyle.OnTimer:
                    // The timer restarts on each activation. A limit of 0 ends it on the first
                    // active update.
                    if (activeTimer >= timeLimit)
                    {
                        SetState(false);
                    }
                    break;

                case eDeactivationStyle.WhenInterationCompleted:
                    // Exact comparison: the interaction's transmitter data must be exactly 1.0 to
                    // count as completed.
                    if (_interaction && _interaction.GetTransmitterData() == 1.0f)
                    {
                        SetState(false);
                    }
                    break;

                case eDeactivationStyle.WhenInterationInUse:
                    if (_interaction && _interaction.IsInUseByPlayer)
                    {
                        SetState(false);
                    }
                    break;

                case eDeactivationStyle.WhenInterationUsedAndReleased:
                    if (_interaction && interactionHasBeenUsed && !_interaction.IsInUseByPlayer)
                    {
                        SetState(false);
                    }
                    break;

                case eDeactivationStyle.OnPlayerEntersDeactivationZone:
                    if (okGetPlayer && deactivationZone && deactivationZone.IsInside(playerPos))
                    {
                        SetState(false);
                    }
                    break;

                case eDeactivationStyle.WhenPlayerGoesOutOfRange:
                    if (okGetPlayer && toPlayerDir.sqrMagnitude > (deactivationRange * deactivationRange))
                    {
                        SetState(false);
                    }
                    break;

                case eDeactivationStyle.WhenPlayerPerformsAnyClimbAction:
                    if(climbFeature && climbFeature.PlayerHasPerformedVaultOrMantelFlag)
                    { 
                        SetState(false);
                    }

                    break;

                case eDeactivationStyle.WhenPlayerCharges:
                    // Reacts to any active charge by the player and does not need a linked
                    // interaction.
                    if(AppManagerSomerville.Helper_PlayerInteractionController.GetActiveCharge() != EntityComponentChargePower.Power.None)
                    {
                        SetState(false);
                    }
                    break;

                case eDeactivationStyle.WhenPlayerChargesRedBust:
                    if(_interaction && _interaction.LastChargePowerUsed == EntityComponentChargePower.State.RedBurst)
                    {
                        SetState(false);
                    }
                    break;
            }
        }

        if (IsActive)
        {
            // Example: activationRange 2, hideRange 3. The prompt shows under 2 units
            // horizontally, switches off unfinished at 3 or more in 3D, and can show again on
            // return within 2.
            if (activationStyle == eActivationStyle.ActiveWhenPlayerComesInRange && hideRange > activationRange)
            {
                if (okGetPlayer)
                {
                    var dif = (OurPosition - playerPos);
                    if (dif.sqrMagnitude >= (hideRange * hideRange))
                    {
                        SetState(false, false);
                    }
                }
            }

            if(activationStyle == eActivationStyle.WhenVaultOrMantelAhead)
            {
                // Switches off unfinished once no vault or mantel lies ahead; it can activate
                // again while the performed flag is still unset.
                if(climbFeature && !climbFeature.IsVaultOrMantelAhead())
                {
                    SetState(false, false);
                }
            }
        }

        // True only while the player is using the interaction and has used it for at least
        // delayAfterInteraction seconds.
        bool AvailableInteractionUsedWithDelay()
        {
            if (_interaction && _interaction.IsInUseByPlayer && _interaction.CurrentTimeInUseByClient >= delayAfterInteraction)
            {
                return true;    
            }
            return false;
        }
    }

    private void OnEnable()
    {
    }

    private void OnDisable()
    {
        // Only the OnDisabled style reacts to disabling; with disableAfterUse, this also finishes
        // the prompt.
        if(IsActive && deactivationStyle == eDeactivationStyle.OnDisabled)
        {
            SetState(false);
        }
    }

    /// <summary>
    /// Called by the manager right after spawning; marking the prompt registered stops its Update
    /// from registering it again.
    /// </summary>
    public virtual void OnSpawned()
    {
        isRegistered = true;

        UpdateVisuals();
    }

    private void Update()
    {
        if (!isRegistered)
        {
            // Register returns false until the manager has set its instance in Start, so this
            // retries every frame.
            isRegistered = InGamePromptManager.Register(this);
        }

        if (isRegistered)
        {
            // From here the manager calls OnUpdate directly, which keeps working even though this
            // component is disabled.
            enabled = false;      //stop updating
        }
    }

    public virtual void OnUpdate(float elapsed)
    {
        // Resolution is retried on every call while it still yields null.
        if (interaction && _interaction == null)
        {
            _interaction = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<CharacterItemInteractionBase>(interaction, false);
        }

        if (!IsFinished)
        {
            UpdateActiveState();
        }

        // The timer advances after the state update, so the frame that activates the prompt
        // already counts its elapsed time.
        if (IsActive)
        {
            activeTimer += elapsed;
        }
        UpdateVisuals();
    }


    private void UpdateVisuals()
    {
        // The visual object tracks IsDisplayed, not just IsActive.
        Utils.EnsureActive(enabledWhenActive, IsDisplayed());
    }
}
