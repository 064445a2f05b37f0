using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

#if UNITY_EDITOR
using UnityEditorInternal;
using UnityEditor;
using System.Runtime.InteropServices.ComTypes;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEditor.SceneManagement;
using Microsoft.Win32;
#endif

namespace brivatia
{
	public class HelperEditorSettings : MonoBehaviour
	{
		public enum eProbuilderPrefabPreviewMode
		{
			Off,     // no layer displayed and not available in the UI
			WireFrame,   // a layer that will always render in wireframe mode, to give a volume without this
									 // being the important part of the representative geometry
			Mesh,   // a layer that will display the mesh it has as its base look, and then also 
							// add a wireframe over the top

			Total           // sentinel for count to iterate through list
		}

		[Header("This is where new prototype scenes will get created using the new scene wizard")]
		public string newSceneCreationFolder = "Assets/Scenes/Test_scenes";
		[Header("This is where Main Level new scenes will get created using the new scene wizard")]
		public string newMainSceneCreationFolder = "Assets/Scenes/Game_scenes";

		[Header("This is where game builds will be stored")]
		public string gameBuildsFolder = "builds"; 

		[Header("Default FBX spawner settings that get set in newly created FbxSpawners")]
		public FbxSpawnerSettings defaultFBXSpawnerSettings;

		[Header("Icons for sub-scenes")]
		public List<IconInfo> subSceneIcons;

		[Header("Specify a mesh to render along with probuilder mesh - when we want to show scale")] 
		public Mesh characterPreviewMesh = null;
		public List<Material> characterPreviewMeshMaterials = null;

		[Header("Specify colours of buttons for model search UI tab")] 
		public List<Color> modelSearchUIColours = null;

		[Header("Do we want a watermark image on the Brivatia editor windows?")]
		public Texture windowWatermark = null;
		public Rect windowWatermarkRect;
		public float windowWatermarkRotation = 45.0f;								// we might want to rotate it
		public Color windowWatermarkColour = Color.white;
		public Vector2 windowWatermarkRotationPivot;	// how to pivot

		public enum eEditorBootMode
		{
			None										= 0,	// do nothing on boot
			LoadPersistentScene			= 1,	// boot will always load the defined persistent scene
			LaunchInitialScene			= 2		// load some default Act save point
		};

		public eEditorBootMode editorBootMode = eEditorBootMode.None;

		public const int toggleWidth = 192;
		public const int toggleHeight = 32;

		public static float GlobalUIScale
		{
			get
			{
				return 1.0f;
			}
			set
			{
			}
		}

		public float globalUIScale = 1.0f;	// there are here so we can serialize them!

		public static float GlobalUISaturation
		{
			get
			{
				return 1.0f;
			}
			set
			{
			}
		}

		public float globalUISaturation = 1.0f;

		public static bool GlobalUIAtFullScale
		{
			get
			{
				#if UNITY_EDITOR
				return true;
				#else
			// on an actual monitor we want it larger
			return true;
				#endif
			}
		}

		public static bool ShowDetailedGameManagerView
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		public bool showDetailedGameManagerView = true;

		public int saveCounter = 0;

		[Header("Brivatia Helper UI Options")]
		public bool showUIEditorGameViews = true;
		public bool showUIEditorTools = true;
		public bool showUIAnimationTools = true;
		public bool showUIShapeZoneTools = true;
		public bool showUIAudioTools = true;
		public bool showUIOptimisationTools = true;
		public bool showUIQuickAccessButtons = true;
		public bool showUIInGameDebug = true;
		public bool showUIEntityView = true;
		public bool showUIGameProgressionMarkers;

		[Header("Use a preset camera view when in editor")]
		public int forcePresetEditorCameraView = -1;    // -1 is None


		#region "Scene Leve Loading"

		public int autoLoadSaveSlot { get; set; } = -1;       // -1 = don't force a save game

		public StreamableScene autoLoadScene { get; set; }

		#endregion // Scene Level Loading

		public static void DrawWindowWatermark()
		{
			// this is broken out so it can be called by all the windows
			HelperEditorSettings helperEditorSettings = GetEditorSettings(UserName);
			if ((helperEditorSettings == null) || (helperEditorSettings.windowWatermark == null))
			{
				helperEditorSettings = GetEditorSettings(null);
			}

			if ((helperEditorSettings != null) && (helperEditorSettings.windowWatermark != null))
			{
				Matrix4x4 oldmatrix = GUI.matrix;	// we will reset at the end
				GUIUtility.RotateAroundPivot(helperEditorSettings.windowWatermarkRotation, helperEditorSettings.windowWatermarkRotationPivot);
				GUI.DrawTexture(helperEditorSettings.windowWatermarkRect, helperEditorSettings.windowWatermark, ScaleMode.ScaleAndCrop, true, 1f, helperEditorSettings.windowWatermarkColour, 0.0f, 0.0f);
				GUI.matrix = oldmatrix;
			}
		}

		// dev and journey update pane colours are at function level so we can change them without recompiling

		public static Color PlayGameColourFg
		{
			get
			{
				return mainButtonTextColour;
			}
		}

		public static Color PlayGameColourBg
		{
			get
			{
				return Saturate(Color.cyan, GlobalUISaturation);
			}
		}

		public static Color mainButtonBackgroundColour
		{
			get
			{
				return Saturate(new Color(0.6f, 0.6f, 1f, 1f), GlobalUISaturation);
			}
		}

		public static Color mainSceneButtonBackgroundColour
		{
			get
			{
				return Saturate(Color.cyan, GlobalUISaturation);
			}
		}

		public static Color additiveSceneButtonBackgroundColour
		{
			get
			{
				return Saturate(new Color(0.4f, 0.9f, 0.4f, 1f), GlobalUISaturation);
			}
		}

		public static Color subSceneHeadingActiveButtonBackgroundColour
		{
			get
			{
				return Saturate(new Color(1f, 0.85f, 0.35f, 1f), GlobalUISaturation);
			}
		}

		public static Color subSceneHeadingNonActiveButtonBackgroundColour
		{
			get
			{
				return Saturate(new Color(1f, 0.9f, 0.6f, 1f), GlobalUISaturation);
			}
		}

		public static Color nonActiveSceneButtonBackgroundColour = Color.grey;

		public static Color RemoveSceneColourFg
		{
			get
			{
				return mainButtonTextColour;
			}
		}

		public static Color RemoveSceneColourBg
		{
			get
			{
				return Saturate(new Color(0.5f, 0f, 0f), GlobalUISaturation);
			}
		}

		public static Color ModifyingActionColourText
		{
			get
			{
				return mainButtonTextColour;
			}
		}

		public static Color ModifyingActionColourBackground
		{
			get
			{
				return Saturate(new Color(0.98f, 0.3f, 0.4f, 1f), GlobalUISaturation);
			}
		}

		public static Color toggleColourOn
		{
			get
			{
				return Saturate(new Color(0.4f, 0.9f, 0.4f, 1f), GlobalUISaturation);
			}
		}

		public static Color toggleColourOff
		{
			get
			{
				return Saturate(new Color(0.3f, 0.6f, 0.3f, 0.5f), GlobalUISaturation);
			}
		}

		public static Color DisabledButtonColourBg
		{
			get
			{
				return Color.grey;
			}
		}

		public static Color mainButtonTextColour = new Color(0.8f, 0.8f, 0.8f, 1f);
		public static Color inactiveTextColour = Color.grey;
		public static Color inactiveBackgroundColour = Color.grey;
		public static Color color_SphereCast = new Color(1, 0.5f, 0);

		#region "Game Debug"

		public bool characterDebugUIEnabled;
		public bool gizmoDebugUIEnabled = true;
		public bool debugShowOnlySelectedItems;
		public bool _debugRenderLinesWithDepthTest = true;
		public bool _debugShowShapes = true;
		public bool _debugAllowShapeEditing = true;
		public bool _debugShowDebugLog;
		public bool _debugShowAudioInfo;
		public bool _debugShowFPSCounter;
		public bool _debugShowEntityDebug;
		public AssetTagID lastEntityDebugType;
		public string lastEntityDebugShownName = "";
		public bool _debugShowCameraDebug;
		public bool _debugShowFloorDetection;
		public bool _debugShowSlipSlideDetection;
		public bool _debugShowFeatureDetecting;
		public bool _debugShowPath;
		public bool _debugShowProximity;
		public bool _debugShowLivePOI;
		public bool _debugShowIK;
		public bool _debugShowControllerInput;
		public bool _debugShowLook;
		public bool _debugShowAim;
		public bool _debugShowPhysics;
		public bool _debugShowTransformLogging;
		public bool _debugShowGraphs;
		public bool _debugShowStickBallsDebug;
		public bool _debugShowStreamingDebug;
		public bool _debugShowTriggerDetails;
		public bool _debugShowVoxelDebug;
		public bool _debugShowUIDebug;
		public bool _debugShowShapesWireframe;
		public bool _debugShowShapesFillOnly;
		public bool _debugShowAIZones;
		public bool _debugShowAIDebug;
		public bool _debugShowHotKeyMenu;
		public bool _debugDisableAllEntityUpdates;
		public bool _debugDisableAllIK;
		public bool _debugDisableTetherAnimation;
		public bool _debugDisableAllRopes;
		public bool _debugForceAutoPlayMode;
		public bool _debugForceAIMovement;
		public bool _debugDisableBlockerIK;
		public bool _debugAllowCameraDebug;
		public bool _debugDisableStreaming;
		public bool _debugEnableNewStreaming;
		public bool _debugShowAnimationDebug;
		public bool _debugDisableAnimationVariables;
		public bool _debugDisableAnimationObstacleDistance;
		public bool _debugDisableAnimationBlockerDistance;
		public bool _debugShowSwimmingDebug;
		public bool _debugShowBlendedCameraZoneDebugVisual;
		public bool _debugShowNavigationDebugInfo;
		public bool _debugShowTetherDebugInfo;
		public bool _debugHiveMindDebugInfo;
		public bool _debugSoftBrakeDebug;
		public bool _debugMantellingDebug;
		public bool _debugShowInteractionDebug;
		public bool _debugShowDragDebug;
		public bool _debugShowObiRopeDebug;
		public bool _enableCineCamSerialization = true;
		public bool _debugShowEnvironmentLightingDebug;
		public bool _debugLogGameLogic;
		public bool _debugShowFootstepDetector;
		public bool _debugShowFootstepEffects;
		public bool _debugShowEntityEnvironmentalEffects;
		public bool _debugPlayerBreatheUnderWater;
		public bool _enableCredits = true;
		public bool _debugShowCommunications;
		public bool _debugShowHandHolding;
		public bool _debugShowSedimentDebug;
		public bool _enableOneInteractionButtonMode = true;
		public bool _enablePadRumble;
		public bool _debugShowEnvBoundaryVisual;
		public bool _debugPlayerIsImmortal;
		public eProbuilderPrefabPreviewMode debugProbuilderPrefabPreviewMode = eProbuilderPrefabPreviewMode.Mesh;

		public static bool useForcedPrimaryInput = false;
		public static Vector2 forcePrimaryInput = Vector2.zero;
		public static bool useForcedSecondaryInput = false;
		public static Vector2 forceSecondaryInput = Vector2.zero;
		public static bool forceContextActionA = false;
		public static bool forceContextActionB = false;
		public static bool forceContextActionBlue = false;
		public static bool forceContextActionRed = false;

		public static bool DebugRenderLinesWithDepthTest
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugRenderLinesWithDepthTest;
			}
		}

		public static bool DebugShowOnlySelectedItems
		{
			get
			{
				return true; 
			}
		}

		public static Color Saturate(Color c, float saturation)
		{
			// saturate
			float inv = saturation;

			c.r *= 255f; c.b *= 255f; c.g *= 255f;

			return new Color(((.213f + .787f * inv) * c.r +
				(.715f - .715f * inv) * c.g +
				(.072f - .072f * inv) * c.b) / 255f,

				((.213f - .213f * inv) * c.r +
				(.715f + .285f * inv) * c.g +
				(.072f - .072f * inv) * c.b) / 255f,

				((.213f - .213f * inv) * c.r +
				(.715f - .715f * inv) * c.g +
				(.072f + .928f * inv) * c.b) / 255f, 1f);

		}

		public static string debugSkipStateName = "";  // we can specify this in the Editor Settings - not exposed here just in case CineCam users get confused
		public string skipStateName = "";

		public static bool DebugShowShapes
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowShapes;
			}
		}

		public static bool DebugAllowShapeEditing
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugAllowShapeEditing;
			}
		}
		public static bool DebugShowDebugLog
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowDebugLog;
			}
		}

		public static bool DebugShowAudioInfo
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowAudioInfo;
			}
		}

		public static bool DebugShowFPSCounter
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowFPSCounter;
			}
		}

		public static bool DebugShowEntityDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowEntityDebug;
			}
			set
			{
				if ((UserSettings != null) && UserSettings._debugShowEntityDebug)
					UserSettings._debugShowEntityDebug = false;
			}
		}

		public static bool DebugShowCameraDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowCameraDebug;
			}
			set
			{
				if ((UserSettings != null) && UserSettings._debugShowCameraDebug)		// switch it off
					UserSettings._debugShowCameraDebug = false;
			}
		}

		public static bool DebugShowFloorDetection
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowFloorDetection;
			}
		}

		public static bool DebugShowSlipSlideDetection
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowSlipSlideDetection;
			}
		}

		public static bool DebugShowFeatureDetecting
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowFeatureDetecting;
			}
		}

		public static bool DebugShowPath
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowPath;
			}
		}

		public static bool DebugShowProximity
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowProximity;
			}
		}

		public static bool DebugShowLivePOI
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowLivePOI;
			}
		}

		public static bool DebugShowIK
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowIK;
			}
		}

		public static bool DebugShowControllerInput
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowControllerInput;
			}
		}

		public static bool DebugShowLook
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowLook;
			}
		}

		public static bool DebugShowAim
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowAim;
			}
		}

		public static bool DebugShowPhysics
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowPhysics;
			}
		}

		public static bool DebugShowTransformLogging
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowTransformLogging;
			}
		}

		public static bool DebugShowGraphs
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowGraphs;
			}
		}

		public static bool DebugShowStickBallsDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowStickBallsDebug;
			}
		}

		public static bool DebugShowStreamingDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowStreamingDebug;
			}
		}

		public static bool DebugShowTriggerDetails
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowTriggerDetails;
			}
		}

		public static bool DebugShowVoxelDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowVoxelDebug;
			}
		}

		public static bool DebugShowUIDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowUIDebug;
			}
		}

		public static bool DebugShowShapesAsWireframe
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowShapesWireframe;
			}
		}

		public static bool DebugShowShapesAsFillOnly
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowShapesFillOnly;
			}
		}

		public static bool DebugShowAIZones
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowAIZones;
			}
		}

		public static bool DebugShowAIDebug(EntityBase entity)
		{
			if (entity && entity.EditorOnly_ShowAIDebug)
				return true;

			return (UserSettings != null) && UserSettings._debugShowAIDebug;
		}

		public static bool DebugShowHotKeyMenu
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowHotKeyMenu;
			}
		}

		public static bool DebugDisableAllEntityUpdates
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableAllEntityUpdates;
			}
		}

		public static bool DebugDisableAllIK
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableAllIK;
			}
		}

		public static bool DebugDisableTetherAnimation
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableTetherAnimation;
			}
		}

		public static bool DebugDisableAllRopes
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableAllRopes;
			}
		}

		public static bool DebugForceAutoPlayMode
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugForceAutoPlayMode;
			}
		}

		public static bool DebugForceAIMovement
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugForceAIMovement;
			}
		}

		public static bool DebugDisableBlockerIK
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableBlockerIK;
			}
		}

		public static bool DebugAllowCameraDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugAllowCameraDebug;
			}
		}


		public static bool DebugDisableStreaming
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableStreaming;
			}
		}

		public static bool DebugEnableNewStreaming
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugEnableNewStreaming;
			}
		}

		public static bool DebugShowAnimationDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowAnimationDebug;
			}
		}

		public static bool DisableAnimationVariables
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableAnimationVariables;
			}
		}

		public static bool DebugDisableAnimationObstacleDistance
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableAnimationObstacleDistance;
			}
		}

		public static bool DebugDisableAnimationBlockerDistance
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugDisableAnimationBlockerDistance;
			}
		}

		public static bool DebugShowSwimmingDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowSwimmingDebug;
			}
		}

		public static bool ShowBlendedCameraZoneDebugVisual
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowBlendedCameraZoneDebugVisual;
			}
		}

		public static bool ShowNavigationDebugInfo(EntityBase entity)
		{
			if (entity && entity.EditorOnly_ShowNavDebug)
				return true;

			return (UserSettings != null) && UserSettings._debugShowNavigationDebugInfo;
		}

		public static bool ShowTetherDebugInfo
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowTetherDebugInfo;
			}
		}

		public static bool DebugHiveMindDebugInfo
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugHiveMindDebugInfo;
			}
		}

		public static bool DebugSoftBrakeDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugSoftBrakeDebug;
			}
		}

		public static bool DebugMantellingDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugMantellingDebug;
			}
		}

		public static bool ShowInteractionDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowInteractionDebug;
			}
		}

		public static bool ShowDragDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowDragDebug;
			}
		}

		public static bool ShowObiRopeDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowObiRopeDebug;
			}
		}

		public static bool enableCineCamSerialization
		{
			get
			{
				return (UserSettings != null) && UserSettings._enableCineCamSerialization;
			}
			set
			{
				if (UserSettings != null) UserSettings._enableCineCamSerialization= value;
			}
		}
		
		public static bool ShowEnvironmentLightingDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowEnvironmentLightingDebug;
			}
		}

		public static bool DebugLogGameLogic
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugLogGameLogic;
			}
		}

		public static bool DebugShowFootstepDetector
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowFootstepDetector;
			}
		}

		public static bool DebugShowFootstepEffects
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowFootstepEffects;
			}
		}

		public static bool DebugShowEntityEnvironmentalEffects
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowEntityEnvironmentalEffects;
			}
		}

		public static bool DebugPlayerBreatheUnderWater
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugPlayerBreatheUnderWater;
			}
		}

		public static bool enableCredits
		{
			get
			{
				return (UserSettings != null) && UserSettings._enableCredits;
			}
			set
			{
				if (UserSettings != null)
					UserSettings._enableCredits = value;
			}
		}

		public static bool DebugShowCommunications
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowCommunications;
			}
		}

		public static bool DebugShowHandHolding
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowHandHolding;
			}
		}

		public static bool DebugShowSedimentDebug
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowSedimentDebug;
			}
			set
			{
				if ((UserSettings != null) && UserSettings._debugShowSedimentDebug)
					UserSettings._debugShowSedimentDebug = false;

			}
		}

		public static bool enableOneInteractionButtonMode
		{
			get
			{
				return (UserSettings != null) && UserSettings._enableOneInteractionButtonMode;
			}
			set
			{
				if (UserSettings != null)
					UserSettings._enableOneInteractionButtonMode = value;
			}
		}

		public static bool disablePadRumble
		{
			get
			{
				return (UserSettings != null) && UserSettings._enablePadRumble;
			}
			set
			{
				if (UserSettings != null)
					UserSettings._enablePadRumble = value;

				if (GameAudioManager.instance)
					GameAudioManager.instance.isPadRumbleEnabled = value;
			}
		}

		public static bool DebugShowEnvBoundaryVisual
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugShowEnvBoundaryVisual;
			}
		}

		public static bool DebugPlayerIsImmortal
		{
			get
			{
				return (UserSettings != null) && UserSettings._debugPlayerIsImmortal;
			}
		}

		#endregion // Game Debug Options

		public int activeCollectionIndex = -1;
		public int activeCollectionType = 0;
		public List<string> debugShowTags = new List<string>();
		public bool debugOnlyShowsTags = false;
		public bool debugShowZoneText = true;
		public AssetTagID characterDebugOwner;
		public bool useReloadStage = false;
		public int currentReloadStage = 0;

		[Header("Quick Access Folder Buttons")]
		public string quickAccessFoldersTitle = "Quick Access Folders";
		public List<FolderInfo> quickAccessFolders;

		[Serializable]
		public class FolderInfo
		{
			public string label;
			public string path;

			public UnityEngine.Object optionalAsset;
			public Texture image;
		}


		[Header("Global Icon Buttons")]
		public Vector2 buttonSize = new Vector2(128, 128);
		public int buttonsWide = 2;
		public List<ButtonData> buttons;

		[Serializable]
		public class ButtonData
		{
			public Texture image;
			public string text;
			public UnityEngine.Object asset;
		}

		public GUIStyle buttonStyle;

		[Serializable]
		public class IconInfo
		{
			public string baseName;
			public Texture2D icon;
			public bool stripBaseName;
		}

		public static eProbuilderPrefabPreviewMode ProbuilderPrefabPreviewMode
		{
			get
			{
				return eProbuilderPrefabPreviewMode.Off;
			}
		}

		public bool showSearchTool = false;

		[Header("Drag assets into this list")]
		public List<UnityEngine.Object> assets = null;

		[Header("Add names of live instances to this list")]
		public List<string> instanceNames = null;

		public string title = "brivatia - favourites";
		public GUIStyle guiStyle;
		public Texture mainIcon = null;
		public Vector2 mainIconSize;
		public bool automaticallyOpenWindow = true;

		public string searchClass = "PlayMakerFSM";
		public string searchName = "";
		public static Color searchColour = Color.yellow;

		public static bool UnityEditorHasSettledDownAfterLoading = false;

		public static bool UnityEditorIsReadyToUse
		{
			get
			{
				return UnityEditorHasSettledDownAfterLoading;
			}
		}


		public static HelperEditorSettings GetEditorSettings(string userName = null)
		{
			return null;
		}

		public static string emptyEditorOnlyBaseSceneAssetPath = "assets/scenes";
		public static string emptyEditorOnlyBaseSceneAssetName = "EditorOnlyEmptyBaseScene";
		public static string persistentBootUpSceneName = "PersistentBootUpScene";

		public static string GetSettingFileName(string userName)
		{
			return string.Format("{0}_{1}", helperEditorSettingsPrefabName, userName != null ? userName : "default");
		}

		#region "Master Act Definition Management"

		public static string masterActDefinitionAssetPath = "Assets/Scenes/_MasterGameDefinition/_MasterGameDefinition.asset";

		static List<GameProgressionMarker> currentEditorProgressMarkers = new List<GameProgressionMarker>();

		public static bool IsForceEditorProgressSet(GameProgressionMarker marker)
		{
			return marker && currentEditorProgressMarkers != null && currentEditorProgressMarkers.Contains(marker);
		}

		public static void SetForceEditorProgressSet(GameProgressionMarker marker, bool set)
		{
			if (set && currentEditorProgressMarkers != null && !currentEditorProgressMarkers.Contains(marker))
			{
				currentEditorProgressMarkers.Add(marker);
			}

			if (!set && currentEditorProgressMarkers != null && currentEditorProgressMarkers.Contains(marker))
			{
				currentEditorProgressMarkers.Remove(marker);
			}
		}

		public static bool DataFoundCorrupt { get; set; } = false;

		public static bool HasMasterGameDefinitionGotCorruptData(MasterGameDefinition masterGameDefinition, out string errorMessage)
		{
			if (masterGameDefinition == null)
			{
				errorMessage = string.Format("MasterGameDefinition is Null");
				return true;
			}

			int countNullActs = 0;

			for (int i = 0; i < masterGameDefinition.collections.Count; i++)
			{
				if (masterGameDefinition.collections[i] == null)
				{
					countNullActs++;
				}
			}

			if (countNullActs > 0)
			{
				errorMessage = string.Format("MasterGameDefinition - x{0} Null Collections", countNullActs);
				return true;
			}

			for (int i = 0; i < masterGameDefinition.collections.Count; i++)
			{
				SceneCollection collection = masterGameDefinition.collections[i];
				if (collection)
				{
					for (int j = 0; j < collection.acts.Count; j++)
					{
						SceneDefinition act = collection.acts[j];
						if (act && act.mainSceneFile == null)
						{
							errorMessage = string.Format("MasterGameDefinition - {0} has corrupt data", act.name);
							return true;
						}
					}
				}
			}

			errorMessage = null;

			return false;
		}

		static MasterGameDefinition masterGameDefinitionInstance = null;

		public static MasterGameDefinition TryGetMasterGameDefinitionAsset(bool forceReload = false)
		{
			return masterGameDefinitionInstance;
		}

		public static SceneDefinition TryGetSceneDefinition(string mainSceneName)
		{
			if (!string.IsNullOrEmpty(mainSceneName))
			{
				// get the corresponding scene definition
				SceneDefinition sceneDefinition = null;
				TryGetMasterGameDefinitionAsset();

				if (masterGameDefinitionInstance)
				{
					sceneDefinition = masterGameDefinitionInstance.FindSceneFromName(mainSceneName);
				}

				return sceneDefinition;	// may be null!
			}

			return null;
		}

		public static SceneDefinition TryGetCurrentActiveEditorScene()
		{
			string sceneName = UserCurrentScene;

			SceneDefinition def = TryGetSceneDefinition(sceneName);
			if (def != null)
			{
				return def;
			}

			return null;
		}


		public static SceneDefinition TryGetCurrentActiveScene()
		{
			return TryGetSceneDefinition(SceneManager.GetActiveScene().name);
		}

		#endregion // Master Act Definition Management



		#region "User Name Management"

		public static string helperEditorSettingsPrefabName = "HelperEditorSettings";
		public static HelperEditorSettings defaultSettings = null;
		public static string settingsPath = "Assets/Editor/";
		static string userKey_UserName = "Somerville.UserName";
		static string userKey_CurrentSceneName = "Somerville.CurrentActName";

		public static bool EditorUIUseNewCharacterItemUI = true;

		public static bool EditorUIShowBaseProperties = false;
		public static bool EditorUIShowManipulatorProperties = false;
		public static bool EditorUIShowAdvancedProperties = true;
		public static bool EditorUIShowIKProperties = false;

		public static HelperEditorSettings cachedDefaultHelperEditorSettings = null;
		public static HelperEditorSettings cachedUserHelperEditorSettings = null;


		public static string cachedUserName = null;

		public static string UserName
		{
			get
			{
				if (cachedUserName == null)
				{
					GetUserNameFromRegistry();
				}

				return cachedUserName;
			}
		}

		public static bool GetUserNameFromRegistry()
		{
			cachedUserName = GlobalEditorSettings.OfficalUserName;
			return false;
		}

		public static void UpdateUserNameInRegistry(string newUserName)
		{
		}

		public static string UserCurrentScene
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public static HelperEditorSettings UserSettings
		{
			get
			{
				if (!AppManagerSomerville.singleton)
					return null;

				return AppManagerSomerville.singleton.buildHelperEditorSettings;
			}
		}

		#endregion // User name management

		#region "Icon Management"

		public static List<IconInfo> GetIconInfoList()
		{
			HelperEditorSettings helperEditorSettings = GetEditorSettings();
			if (helperEditorSettings)
				return helperEditorSettings.subSceneIcons;

			return null;
		}

		public static IconInfo HasIconInfo(string filename)
		{
			HelperEditorSettings helperEditorSettings = GetEditorSettings();
			if (helperEditorSettings)
			{
				foreach (IconInfo info in helperEditorSettings.subSceneIcons)
				{
					if (filename.ToLower().Contains(info.baseName.ToLower()))
						return info;
				}
			}

			return null;
		}

		public static int userGeneratedIconSize = 128;
		public static string userGeneratedIconPathScenes = "Assets/Gizmos/Brivatia/EditorGenerated";

		public static int probuilderGeneratedIconSize = 128;
		public static string userGeneratedIconPathProbuilder = "Assets/Gizmos/Brivatia/EditorGenerated/Probuilder";
		#endregion // Icon Management

		public enum eCommentMode
		{
			Append,
			Reset
		}

		public static void UpdateObjectComments(GameObject target, string comment, eCommentMode mode = eCommentMode.Append)
		{
			if (!HelperEditorSettings.DebugLogGameLogic)
				return;

			if (target == null)
				return;

			DebugComment owner = target.GetComponent<DebugComment>();
			if (owner == null)
				owner = target.AddComponent<DebugComment>();

			string existing = "";
			if (mode == eCommentMode.Append)
				existing = owner.text;

			string time = string.Format("{0:0.0}s", Time.realtimeSinceStartup);

			existing += string.Format("[{0}] {1}\n", time, comment);

			owner.text = existing;
		}

		public static void UpdateObjectComments_ObjectEnabled(GameObject owner, GameObject target, bool enabled)
		{
			if (!HelperEditorSettings.DebugLogGameLogic)
				return;

			if (target)
			{
				string ownerName = owner ? owner.name : "unknown_owner";

				Color c = enabled ? Color.green : Color.red;
				string toggled = string.Format("was {0} by {1}", UnityUtils.AddRichTextColourTag(enabled ? "enabled" : "disabled", c), ownerName);

				// name
				HelperEditorSettings.UpdateObjectComments(target, string.Format("I {0}", toggled));

				// add a more informative debug message
				toggled = string.Format("{0} {1}", UnityUtils.AddRichTextColourTag(target.name, Color.cyan), toggled);
				DebugManager.PostMessage(string.Format("{0}", toggled));
			}
		}

		static GameProgressionReloadPoint currentEditorReloadPoint = null;	// cached as we don't want handcoded points at runtime!
	}
}
