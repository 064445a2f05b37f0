/*
 * Acts as the game's application singleton: it stores itself in a static instance on awake,
 * recomputes static game-ready and player-ready flags on every update, and exposes static helpers
 * that other code calls to reach entities, player components, managers, input, saves and cameras.
 * Most helpers check IsGameReady or the instance first, and return null, false or zero when that
 * check fails. It also holds the shape tag string constants, a debug-entity selection, and a 0..1
 * debug throb value that advances on each update. The Cinemachine update mode is stored statically
 * and applied again in OnStart.
 */
#define BUILD_DOTS_ENABLED
#define DONT_SHUTDOWN_ON_QUIT

using System.Collections.Generic;
using UnityEngine;

using Cinemachine;

namespace brivatia
{
  public class AppManagerSomerville : AppManager
  {
    public bool ShownAiControlBoxEditorWarning { get; set; }
    
    /// <summary>
    /// Builds a new list on each call, so callers may change it freely. DebugIsValidShapeTage
    /// checks against exactly this list, so constants left out of it fail that check. These include
    /// TAG_RestrictXAxisTag, TAG_RestrictZAxisTag, TAG_AimStyleDepth and the two allow-jump tags.
    /// </summary>
    public static List<string> GetAllValidTags()
    {
      List<string> tagsList = new List<string>();
      tagsList.Add(TAG_NoFlyZone);
      tagsList.Add(TAG_RestrictToPath);
      tagsList.Add(TAG_AimStyleCircle);
      tagsList.Add(TAG_AllowPlayerCrouch);
      tagsList.Add(TAG_NoRunningZone);
      tagsList.Add(TAG_NoMantellingZone);
      tagsList.Add(TAG_3dMantellingZone);
      tagsList.Add(TAG_3dVaultingZone);
      tagsList.Add(TAG_CrouchOnlyZone);
      tagsList.Add(TAG_AllowPlayerCrawl);
      tagsList.Add(TAG_CrawlOnlyZone);
      tagsList.Add(TAG_NarrowWalkwayZone);
      tagsList.Add(TAG_StairsZone);
      tagsList.Add(TAG_UseRigidbody);
      tagsList.Add(TAG_AllowPlayerSlide);
      tagsList.Add(TAG_ReparentingZoneTag);
      tagsList.Add(TAG_PlayerVisuallyObscured);
      tagsList.Add(TAG_SetEnvInside);
      tagsList.Add(TAG_SetEnvOutside);
      tagsList.Add(TAG_SimpleSwimmingZone);
      tagsList.Add(TAG_NoSwimmingAllowed);
      tagsList.Add(TAG_FluidCurrentZone);
      tagsList.Add(TAG_ExtinguishCombustableZone);
      tagsList.Add(TAG_LadderZone);
      tagsList.Add(TAG_LadderNoDismountZone);
      tagsList.Add(TAG_SlipSlideZone);
      tagsList.Add(TAG_VegetationZone);
      tagsList.Add(TAG_SidleZone);
      tagsList.Add(TAG_IsCameraZoneTag);
      tagsList.Add(TAG_StickySedimentZone);
      tagsList.Add(TAG_CleanSedimentZone);
      tagsList.Add(TAG_NonTeleportNavLinkZone);
      tagsList.Add(TAG_SpeedOverrideZone);
      tagsList.Add(TAG_AllowMantel);
      tagsList.Add(TAG_AllowVault);
      tagsList.Add(TAG_BentoSqueeze);
      tagsList.Add(TAG_NoBackTrackingZone);
      tagsList.Add(TAG_DefineMantelDirection);
      tagsList.Add(TAG_HiddenFromLineOfSight);
      tagsList.Add(TAG_PettingZone);

      return tagsList;
    }

    /// <summary>
    /// The string values are what gets compared, so changing one changes which tag
    /// DebugIsValidShapeTage accepts for that constant.
    /// </summary>
    public const string TAG_NoFlyZone = "no_fly_zone";
    public const string TAG_RestrictToPath = "restrict_player_path";
    public const string TAG_RestrictXAxisTag = "restrict_player_x_axis";
    public const string TAG_RestrictZAxisTag = "restrict_player_z_axis";
    public const string TAG_AimStyleDepth = "aim_style_depth";
    public const string TAG_AimStyleCircle = "aim_style_circle";
    public const string TAG_AllowPlayerCrouch = "allow_player_crouch";
    public const string TAG_AllowPlayerCrawl = "allow_player_crawl";
    public const string TAG_AllowPlayerSlide = "allow_player_slide";
    public const string TAG_NoRunningZone = "no_running_zone";
    public const string TAG_NoMantellingZone = "no_mantelling_zone";
    public const string TAG_3dMantellingZone  = "3d_mantelling_zone";
    public const string TAG_3dVaultingZone = "3d_vaulting_zone";
    public const string TAG_CrouchOnlyZone = "crouch_only_zone";
    public const string TAG_CrawlOnlyZone = "crawl_only_zone";
    public const string TAG_NarrowWalkwayZone = "narrow_walkway_zone";
    public const string TAG_StairsZone = "stairs_zone";
    public const string TAG_UseRigidbody = "enable_rigidbody";
    public const string TAG_ReparentingZoneTag = "reparenting_zone";
    public const string TAG_PlayerVisuallyObscured = "player_visually_obscured";
    public const string TAG_SetEnvInside = "set_env_inside";
    public const string TAG_SetEnvOutside = "set_env_outside";
    public const string TAG_SimpleSwimmingZone = "simple_swimming_zone";
    public const string TAG_NoSwimmingAllowed = "no_swimming_allowed";
    public const string TAG_FluidCurrentZone = "fluid_current_zone";
    public const string TAG_LadderZone = "ladder_zone";
    public const string TAG_LadderNoDismountZone = "no_dismount_ladder_zone";
    public const string TAG_SidleZone = "sidle_zone";
    public const string TAG_SlipSlideZone = "slip_slide_zone";
    public const string TAG_VegetationZone = "vegetation_zone";
    public const string TAG_IsCameraZoneTag = "is_camera_zone";
    public const string TAG_StickySedimentZone = "sticky_sediment_zone";
    public const string TAG_CleanSedimentZone = "clean_sediment_zone";
    public const string TAG_ExtinguishCombustableZone = "extinguish_combustable_zone";
    public const string TAG_NonTeleportNavLinkZone = "non_teleport_nav_link";
    public const string TAG_SpeedOverrideZone = "speed_override_zone";
    public const string allowJumpingLeftTag = "allow_jump_left";
    public const string allowJumpingRightTag = "allow_jump_right";
    public const string TAG_AllowMantel = "allow_mantel";
    public const string TAG_AllowVault= "allow_vault";
    public const string TAG_BentoSqueeze = "bento_squeeze";
    public const string TAG_NoBackTrackingZone= "no_backtracking_zone";
    public const string TAG_DefineMantelDirection = "override_mantel_direction";
    public const string TAG_HiddenFromLineOfSight = "hidden_from_line_of_sight";
    public const string TAG_PettingZone = "petting_zone";

    /// <summary>
    /// Holds the current player entity and the player components that OnUpdate and the player
    /// helpers read.
    /// </summary>
    public SomervilleGameSettings gameSettings;

    /// <summary>
    /// Assigned only at the end of OnAwake, after the base call. singleton, IsInUse and the
    /// null-checked getters read it, so they see null until then.
    /// </summary>
    private static AppManagerSomerville instance = null;

    /// <summary>
    /// Readiness levels tested by CanExecute: game ready, game and main player ready, or no wait at
    /// all.
    /// </summary>
    public enum eExecuteMode
    {
      WaitTillGameReady,
      WaitTillPlayerCreated,
      ExecuteImmediately
    }
    // Runtime Platform Override, for testing different platform features/visuals
    public PlatformSettings.ePlatform RuntimeOverridePlatformSettings { get; set; }

    // debug throbbing
    private float debugThrobTimer;
    private float debugThrobValue ;
    /// <summary>
    /// Passed to Utils.Oscillate as its period in OnUpdate.
    /// </summary>
    private float debugThrobPeriod = 0.75f ;

    /// <summary>
    /// Instance-side storage behind the static ActiveDebugEntity and NoActiveDebugEntityOrItIsMe.
    /// </summary>
    public EntityBase _ActiveDebugEntity { get; set; }

    public static EntityBase ActiveDebugEntity
    {
      get 
      { 
        // With no singleton there is nothing selected, so this returns null.
        if (!singleton)
          return null;
        return singleton._ActiveDebugEntity; 
      }
    }

    /// <summary>
    /// True when there is no singleton, no active debug entity, or the given entity is the active
    /// one. With nothing selected every entity passes; with entity A selected, A passes and B does
    /// not.
    /// </summary>
    public static bool NoActiveDebugEntityOrItIsMe(EntityBase entity)
    {
      if (!singleton)
        return true;
      return singleton._ActiveDebugEntity == null || singleton._ActiveDebugEntity == entity;
    }

    /// <summary>
    /// Rebuilds the whole tag list on each call and searches it linearly.
    /// </summary>
    public static bool DebugIsValidShapeTage(string tag)
    {
      return AppManagerSomerville.GetAllValidTags().Contains(tag);
    }

    public static AppManagerSomerville singleton
    {
      get
      {
        return instance;
      }
    }

    public static bool IsInUse
    {
      get
      {
        return instance != null;
      }
    }

    public static bool IsAudioSystemInitialised
    {
      get
      {
        return instance != null && instance.audioIsReady;
      }
    }

    public static bool IsGameReadyAndNotPausedOrShuttingDown
    {
      get
      {
        // IsGameReady is tested first, and the flag is only raised in OnUpdate while an instance
        // exists, so singleton is reached only after that.
        return IsGameReady && !singleton.IsGamePlayPaused && !singleton.IsGameShuttingDown();
      }
    }

    public static bool DoesPlayerExistAndNotShuttingDown
    {
      get
      {
        return IsGameAndMainPlayerReady && !singleton.IsGameShuttingDown();
      }
    }

    public static bool DoesPlayerExistAndNotPausedOrShuttingDown
    {
      get
      {
        return IsGameAndMainPlayerReady && !singleton.IsGamePlayPaused && !singleton.IsGameShuttingDown();
      }
    }

    public static bool IsGameReady
    {
      get
      {
        return AppManager.cached_GameIsReady;
      }
    }

    public static bool IsGameAndMainPlayerReady
    {
      get
      {
        // Both flags are static and refreshed in OnUpdate, so they reflect the state as of the
        // last update.
        return AppManager.cached_GameIsReady && cached_PlayerIsReady;
      }
    }

    public static PlatformSettings.ePlatform Platform
    {
      get
      {
        // Returns None when no instance exists, instead of reading platformSettings.
        if (instance == null) return PlatformSettings.ePlatform.None;
        return instance.platformSettings.CurrentPlatform;
      }
    }

    public static bool CanExecute(eExecuteMode mode)
    {
      // Unlisted modes and ExecuteImmediately return true. The other two map onto IsGameReady and
      // IsGameAndMainPlayerReady.
      switch (mode)
      {
        default:
          return true;

        case eExecuteMode.ExecuteImmediately:
          return true;

        case eExecuteMode.WaitTillGameReady:
          return IsGameReady;

        case eExecuteMode.WaitTillPlayerCreated:
          return IsGameAndMainPlayerReady;
      }
    }

    public static bool IsPlayerInputAllowed
    {
      get
      {
        // Gives the same answer as IsGameReady.
        if (IsGameReady) return true;
        return false;
      }
    }

    public static bool IsNotUsingAnalogueControlMethod
    {
      get
      {
        // False when there is no instance or the platform manager returns no save manager.
        PlatformSaveManager saveManager = instance ? instance.platformManager.GetSaveManager() : null;
        return saveManager && saveManager.IsNotUsingAnalogueControlMethod();
      }
    }

    /// <summary>
    /// Written only in OnAwake, OnStart and OnUpdate.
    /// </summary>
    public static bool cached_PlayerIsReady { get; set; } = false;
    
    public override void OnAwake()
    {
      // The ready flags are static and outlive any instance, so they are cleared before
      // base.OnAwake runs. instance is set only after the base call.
      AppManager.cached_GameIsReady = false;
      cached_PlayerIsReady = false;
      base.OnAwake();
      instance = this;
    }

    public override void OnStart()
    {
      AppManager.cached_GameIsReady = false;
      cached_PlayerIsReady = false;
      // Applies the stored static camera mode to the in-game camera's Cinemachine brain before the
      // base start runs.
      SetGameCameraMode(__UpdateGameCameraAfterPlayerUpdate);
      base.OnStart();
    }

    public override void OnUpdate(float elapsed)
    {
      // Readiness needs an instance, a game status that reports ready, and audio that is ready. If
      // any of these fails, the else branch clears both flags.
      if(instance != null && instance.gameStatus != null  && instance.gameStatus.IsReady() && instance.audioIsReady)
      {
        // Shutting down stops the flag from being raised, but it does not lower a flag that is
        // already set.
        if (!AppManager.cached_GameIsReady && !IsGameShuttingDown())
        {
          AppManager.cached_GameIsReady = true;
        }
          
        // Player readiness is rechecked every frame while the game is ready, so it drops as soon
        // as currentPlayerEntity becomes null.
        cached_PlayerIsReady = gameSettings.currentPlayerEntity != null;
      }
      else
      {
        if (AppManager.cached_GameIsReady)
          AppManager.cached_GameIsReady = false;
        if (cached_PlayerIsReady)
          cached_PlayerIsReady = false;
      }

      base.OnUpdate(elapsed);

      // The timer accumulates without bound. Each oscillation value v is remapped as v*0.5+0.5, so
      // -1 gives 0, 0 gives 0.5 and 1 gives 1.
      debugThrobTimer += elapsed;
      debugThrobValue = Utils.Oscillate(debugThrobTimer, debugThrobPeriod) * 0.5f + 0.5f;
    }

    public static EntityBase Helper_FindEntity(AssetTagID id)
    {
      // Returns null until the game is ready.
      if (IsGameReady) return singleton.gameStatus.entityManager.FindFirstEntity(id);
      return null;
    }

    public static EntityBase Helper_SpawnEntity(EntityBase prefab, Vector3 position, Quaternion rotation, Transform optionalParent = null, bool hidden = false)
    {
      if (IsGameReady) return singleton.gameStatus.entityManager.SpawnEntity(prefab, position, rotation, optionalParent, hidden);
      return null;
    }

    /// <summary>
    /// Spawns the prefab's GameObject through the entity manager and returns its T component. The
    /// result is null when the game is not ready, when the spawn yields nothing, or when the new
    /// object has no T.
    /// </summary>
    public static T Helper_SpawnMaster<T>(T prefab, Vector3 position, Quaternion rotation, Transform optionalParent = null) where T : MonoBehaviour
    {
      if (IsGameReady)
      {
        GameObject newObject = singleton.gameStatus.entityManager.SpawnMaster(prefab.gameObject, position, rotation, optionalParent);
        if (newObject) return newObject.GetComponent<T>();
      }
      return null;
    }

    public static EntityPlayer Helper_PlayerEntity
    {
      get
      {
        if (IsGameReady) return singleton.gameSettings.currentPlayerEntity;
        return null;
      }
    }

    public static float Helper_CurrentPlayerRedBlueChargeTime
    {
      get
      {
        // Each link is checked in turn, so the charge time is 0 when the game is not ready, there
        // is no player, or the player has no cached charge component.
        if (IsGameReady && singleton.gameSettings.currentPlayerEntity && singleton.gameSettings.currentPlayerEntity.cached_EntityComponentChargePower)
          return singleton.gameSettings.currentPlayerEntity.cached_EntityComponentChargePower.CurrentChargeTime();
        return 0.0f;
      }
    }

    public static StateDrivenCharacterBase Helper_PlayerStateDrivenCharacterBase
    {
      get
      {
        if (IsGameReady) return singleton.gameSettings.stateDrivenCharacterBase;
        return null;
      }
    }

    public static EntityComponentInteractionController Helper_PlayerInteractionController
    {
      get
      {
        if (IsGameReady) return singleton.gameSettings.interactionController;
        return null;
      }
    }

    public static EntityComponentItemController Helper_PlayerItemController
    {
      get
      {
        if (IsGameReady) return singleton.gameSettings.itemController;
        return null;
      }
    }

    public static EntityComponentPathFollower Helper_PlayerPathFollower
    {
      get
      {
        if (IsGameReady) return singleton.gameSettings.pathFollower;
        return null;
      }
    }

    /// <summary>
    /// Before the game is ready this returns false even for a null marker. Once ready, a null
    /// marker returns nullMeansProgressMet, which is true by default.
    /// </summary>
    public static bool Helper_GameProgressMet(GameProgressionMarker marker, bool nullMeansProgressMet = true)
    {
      if (!IsGameReady) return false;
      if (marker == null) return nullMeansProgressMet;
      return singleton.gameStatus.CheckGameProgress(marker);
    }

    /// <summary>
    /// Unlike most helpers this has no readiness check. It needs the singleton, its input
    /// controller manager and a current input controller to exist.
    /// </summary>
    public static bool Helper_TestDigitalInput(InputControllerSomerville.eDigitalInput input)
    {
      return singleton.inputControllerManager.currentInputController.TestDigitalInput(input);
    }

    public static bool Helper_GetInput(InputControllerSomerville.eControlType input)
    {
      // Only the OnHeld trigger is queried.
      return singleton.inputControllerManager.currentInputController.GetInput(input, InputControllerSomerville.eTrigger.OnHeld);
    }

    /// <summary>
    /// This and the following manager getters check only for an instance and its settings or status
    /// object, not IsGameReady.
    /// </summary>
    public static WorldManager GetWorldManager()
    {
      if(instance && instance.gameSettings)
      {
        return instance.gameSettings.worldManager;
      }
      return null;
    }

    public static GameOcclusionManager GetOcclusionManager()
    {
      if (instance && instance.gameStatus)
      {
        return instance.gameStatus.occlusionManager;
      }
      return null;
    }

    public static ZoneManager GetZoneManager()
    {
      if (instance && instance.gameStatus)
      {
        return instance.gameStatus.zoneManager;
      }
      return null;
    }

    public static TargetManager GetTargetManager()
    {
      if (instance && instance.gameStatus)
      {
        return instance.gameStatus.targetManager;
      }
      return null;
    }

    public static RigidBodyManager GetRigidBodyManager()
    {
      if (instance && instance.gameStatus)
      {
        return instance.gameStatus.rigidBodyManager;
      }
      return null;
    }

    /// <summary>
    /// Enables debug menu access and debug output in builds by writing to appBuildSettings, then
    /// shows a temporary debug text.
    /// </summary>
    public static void SetTargetMet()
    {
      if(instance && instance.appBuildSettings)
      {
        instance.appBuildSettings.allowDebugMenuAccessInBuild = true;
        instance.appBuildSettings.allowDebugOutputInBuild = true;
        DebugManager.ShowTemporaryDebugText(":)");
      }
    }

    /// <summary>
    /// Puts the initial scene first and then the other scenes in their order, in a new list on each
    /// call.
    /// </summary>
    public List<SceneDefinition> GetAllScenesInCurrentBuild()
    {
      List<SceneDefinition> allScenes = new List<SceneDefinition>();
      
      allScenes.Add(appBuildSettings.initialGameScene);
      allScenes.AddRange(appBuildSettings.otherScenes);
      
      return allScenes;
    }


    /// <summary>
    /// Returns null when there is no main camera or it has no CinemachineBrain.
    /// </summary>
    public static CinemachineBrain FindCinemachineBrain()
    {
      // An invalid Camera means that is no Cinemachine
      if (AppManager.MainCamera)
      {
        GameObject camera = AppManager.MainCamera.gameObject;
        if (camera)
        {
          return camera.GetComponent<CinemachineBrain>();
        }
      }
      return null;
    }

    /// <summary>
    /// Finds the virtual camera on the named reference's instance and toggles its GameObject,
    /// returning true. If the instance has no virtual camera it posts an error and returns false; a
    /// missing reference also returns false.
    /// </summary>
    public static bool SetCinemachineVirtualCamera(NamedReference namedRef, bool active)
    {
      if (namedRef)
      {
        CinemachineVirtualCamera vcam = namedRef.GetComponentOnInstance<CinemachineVirtualCamera>();
        if (vcam)
        {
          if(active)
          {
            CinemachineBrain brain = FindCinemachineBrain();
          }
          vcam.gameObject.SetActive(active);
          return true;
        }
        DebugManager.PostError("TrySetGameCamera - NamedRef " + namedRef.name + " is not a CinemachineVirtualCamera", false);
      }
      return false;
    }

    /// <summary>
    /// The flag is stored statically even when there is no in-game camera or brain, so OnStart can
    /// apply it later. With ManualUpdate the brain stops updating itself and needs an explicit
    /// ManualUpdate call; SmartUpdate leaves the timing to Cinemachine.
    /// </summary>
    public void SetGameCameraMode(bool afterPlayerUpdate) 
    {
      __UpdateGameCameraAfterPlayerUpdate = afterPlayerUpdate;
     
      var cinemachineBrain = inGameCamera ? inGameCamera.gameObject.GetComponent<CinemachineBrain>() : null;
      if(cinemachineBrain)
      {
        cinemachineBrain.m_UpdateMethod = afterPlayerUpdate ? CinemachineBrain.UpdateMethod.ManualUpdate : CinemachineBrain.UpdateMethod.SmartUpdate;
        DebugManager.PostMessage("Camera set to " + cinemachineBrain.m_UpdateMethod.ToString());
      }
    }

    public static void DestroyGameObject(GameObject gameObject)
    {
      if (gameObject)
        GameObject.Destroy(gameObject);
    }

    public static bool IsUnlockedReloadPoint(string namedReloadPoint)
    {
      PlatformSaveManager saveManager = instance ? instance.platformManager.GetSaveManager() : null;
      return saveManager && saveManager.IsUnlockedReloadPoint(namedReloadPoint);
    }

    /// <summary>
    /// Runs only when a game status exists. It kills all entities, resets the camera manager, then
    /// resets every sequence controller found in the scene, skipping any manager that is absent.
    /// </summary>
    public void DoSoftGameResetDuringFadedLevelTransition()
    {
      if(gameStatus)
      {
        if(gameStatus.entityManager)
          gameStatus.entityManager.KillAll(true, true);
        if(gameStatus.cameraManager)
          gameStatus.cameraManager.DoSoftGameResetDuringFadedLevelTransition();

        List<BrivatiaSequenceController> sequenceControllers = UnityUtils.FindAllComponentsInScene<BrivatiaSequenceController>(true, false);
        for(int i = 0; i < sequenceControllers.Count; ++i)
        {
          sequenceControllers[i].DoSoftGameResetDuringFadedLevelTransition();
        }
      }
    }

    public Obi.ObiSolver obiSolver = null;

    /// <summary>
    /// Returns null when there is no singleton.
    /// </summary>
    public static Obi.ObiSolver ObiSolver
    {
      get
      {
        if (singleton)
          return singleton.obiSolver;
        return null;
      }
    }

    public static float DebugThrobValue
    {
      get
      {
        // Stays 0 without a singleton; otherwise it is the 0..1 value computed in OnUpdate.
        if (singleton)
          return singleton.debugThrobValue;
        return 0.0f;
      }
    }

    /// <summary>
    /// Written by SetGameCameraMode and read by OnStart. Because it is static, it persists across
    /// instances.
    /// </summary>
    public static bool __UpdateGameCameraAfterPlayerUpdate { get; set; } = false;

    public static bool RequestRefreshSceneWhenInEditor = false;

    /// <summary>
    /// Starts at -1 so the first report always posts a frame header, since Time.frameCount is never
    /// negative.
    /// </summary>
    private static int lastReportFrameIndex = -1;
    /// <summary>
    /// Posts at most one header per frame, then one line per call with a four-digit frame number;
    /// frame 37 with "move" gives "#0037 [move]". Even and odd frames use different colours, so
    /// consecutive frames alternate. Nothing is posted unless the game is ready, unpaused and not
    /// shutting down.
    /// </summary>
    public static void ReportUpdateInfo(string moreInfo)
    {
      if (IsGameReadyAndNotPausedOrShuttingDown)
      {
        int currentFrame = Time.frameCount;
        if (lastReportFrameIndex != currentFrame)
        {
          lastReportFrameIndex = currentFrame;
          DebugManager.PostMessage($"Frame {currentFrame} ...");
        }
        string msg = $"#{currentFrame:0000} [{moreInfo}]";
        Color colour = (currentFrame % 2 == 0) ? ColourLibrary.Yellow.Dijon : ColourLibrary.Green.Mint; 
        DebugManager.PostMessage(UnityUtils.AddRichTextColourTag(msg, colour));
      }
    }

    public static MasterGameDefinition MasterGameDefinition
    {
      get
      { 
        // Returns null without a singleton.
        if (!singleton)
          return null;
        return singleton.masterGameDefinition;
      }
    }
  }
}
