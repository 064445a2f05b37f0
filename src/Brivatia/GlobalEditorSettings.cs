/*
 * Holds editor-side configuration: serialized references to icons, debug meshes, materials,
 * prefabs and lists that are set on a GlobalEditorSettings component, plus static folder,
 * file-name and build-machine strings fixed in code. Most static accessors read one shared
 * instance through the static cachedSettings field. While that field is null or refers to a
 * destroyed Unity object, they return null, or false from the out-parameter methods. That lets
 * editor code call them before settings exist without throwing. Lookups go through Settings, which
 * turns a destroyed reference into a real null before any field is read.
 */
using UnityEngine;
using System.Collections.Generic;

namespace brivatia
{

	/// <summary>
	/// Deriving from MonoBehaviour makes the public instance fields serializable and editable in
	/// the Inspector on whichever object carries this component, while the static members give code
	/// a way to reach one shared instance without holding a scene reference.
	/// </summary>
	public class GlobalEditorSettings : MonoBehaviour
	{

		[Header("WorldEnvironmentSystem prefab spawned in editor")]
		public WorldEnvironmentSystem worldEnvironmentSystem = null;

		[Header("Who is on the team")]
		public List<string> editorTeamMembers;

		[Header("Master Entities")]
		public VersionedEntities versionedEntities = null;

		[Header("Animators for easy access menu in BlendTree menu")]
		public List<EntityAnimated> quickAccessAnimatorsForBlendTreeUI;
		public List<string> quickAccessAnimatorsForBlendTreeUIButtonNames;

		/// <summary>
		/// Most of these textures have a matching static property further down that returns the
		/// field, or null when no settings instance is cached, so a null icon can mean either
		/// missing settings or an unassigned slot.
		/// </summary>
		[Header("Icons for editor UI")]
		public Texture makeBuildIcon = null;
		public Texture makeBuildIconXbox = null;
		public Texture makeBuildIconXboxX = null;
		public Texture searchIcon = null;
		public Texture applyIcon = null;
		public Texture refreshIcon = null;
		public Texture namedReferenceIcon = null;
		public Texture assetIcon = null;
		public Texture inBuildIcon = null;
		public Texture fsmIcon = null;
		public Texture shapeIcon = null;
		public Texture shapeFloorIcon = null;
		public Texture shapeRotateIcon = null;
		public Texture playIcon = null;
		public Texture pauseIcon = null;
		public Texture stopIcon = null;
		public Texture fbxIcon = null;
		public Texture cameraTripodIcon = null;
		public Texture cameraIcon = null;
		public Texture cameraPathIcon = null;
		public Texture globalCameraMixerIcon = null;
		public Texture cameraDollyTrackIcon = null;
		public Texture debugIcon = null;
		public Texture warningIcon = null;
		public Texture mainSceneIcon = null;
		public Texture subSceneIcon = null;
		public Texture notJoinedIcon = null;
		public Texture joinedIcon = null;
		public Texture pencilIcon = null;
		public Texture fpsIcon = null;
		public Texture pathIcon = null;
		public Texture audioIcon = null;
		public Texture controllerIcon = null;
		public Texture streamingIcon = null;
		public Texture ikIcon = null;
		public Texture characterIcon = null;
		public Texture graphIcon = null;
		public Texture notepadIcon = null;
		public Texture zoneIcon = null;
		public Texture goldStarIcon = null;
		public Texture nonGoldStarIcon = null;
		public Texture animationIcon = null;
		public Texture buildInProgressIcon = null;
		public Texture buildFailedIcon = null;
		public Texture buildSuccessIcon = null;
		public Texture autoBuildIcon = null;
		public Texture checkBoxIcon = null;
		public Texture checkBoxTickIcon = null;
		public Texture checkBoxCrossIcon = null;
		public Texture radarIcon = null;
		public Texture addIcon = null;
		public Texture deleteIcon = null;
		public Texture upIcon = null;
		public Texture downIcon = null;
		public Texture lightingIcon = null;
		public Texture lightingCrossIcon = null;
		public Texture lightingTickIcon = null;
		public Texture externalToolIcon = null;
		public Texture aimIcon = null;
		public Texture carryIcon = null;
		public Texture throwIcon = null;
		public Texture restrictIcon = null;
		public Texture probuilderIcon = null;
		public Texture spawnerIcon = null;
		public Texture spawnerClosedIcon = null;
		public Texture spawnerOpenIcon = null;
		public Texture spawnerTimerIcon = null;
		public Texture defaultSceneIcon = null;
		public Texture brainIcon = null;
		public Texture createIKPosesIcon = null;
		public Texture loadMainSceneIcon = null;
		public Texture loadAllScenesIcon = null;
		public Texture unloadAllScenesIcon = null;
		public Texture loadSceneAdditiveIcon = null;
		public Texture badPrefabIcon = null;
		public Texture aiControlBoxIcon = null;
		public Texture aiControlBoxIconExecuting = null;
		public Texture aiControlBoxIconCancelled = null;
		public Texture aiControlBoxIconFinished = null;
		public Texture aiControlBoxIconQueued = null;

		/// <summary>
		/// Each entry pairs a base name with a Texture2D and a strip flag; IconInfo is marked
		/// Serializable so the list appears as editable entries in the Inspector.
		/// </summary>
		[Header("Icons for sub-scenes")]
		public List<IconInfo> subSceneIcons;
		
		[Header("Scene Sockets")]
		public Mesh socketMesh;
		public Material socketMeshMaterial;
		public Mesh socketPlugMesh;
		public Material socketPlugMeshMaterial;
		/// <summary>
		/// The Range attribute only limits the Inspector slider to 0 through 360; a value assigned
		/// from code is not clamped by it.
		/// </summary>
		[Range(0,360)]
		public float socketMeshYaw = 90.0f;
		
		[Header("Spawner Editor Selected Object Material")]
		public Material spawnerSelectedMaterial;

		[Header("Miscellaneous debug drawing meshes")]
		public Mesh capsuleMesh = null;

		[Header("Debug ray cast visualisation mesh/materials")]
		public Mesh sphereMesh = null;
		public Mesh sphereCastMesh = null;
		public Material sphereCastMaterial = null;
		public Material sphereCastHitMaterial = null;

		[Header("Path debug visuals")]
		public Mesh pathNodeMesh = null;
		public Material pathNodeMaterial = null;
		public GameObject boxColliderVisualisationPrefab;

		[Header("WayPointGroups Debug Render")]
		public Mesh groupWayPointMesh = null;
		public Material groupWayPointMaterial = null;

		/// <summary>
		/// A LayerMask holds one bit per layer, so a raycast using it only considers colliders on
		/// layers whose bits are set here.
		/// </summary>
		[Header("Path Helper Data")]
		public LayerMask defaultPathFloorDetectionLayerMask;
		
		[Header("Here we list all the autoplay options we want to access in the brivatia helper UI")]
		public List<AutoTestBase> autoTestPresets;

		[Header("Here is the PlatformSettings we are using")]
		public PlatformSettings platformSettingsPrefab;

		[Header("IK Preview Animations")]
		public GameObject ikDefaultPose;
		public List<string> ikAnimationPreviews;

		[Header("IK Gizmos")]
		public IKPoseMannequinToolParent ikToolPrefab;
		public IKPoseMannequinToolParent iKToolPrefabErik;

		/// <summary>
		/// FindIKEditorInfo scans this list in order and returns the first entry whose part
		/// matches, so with duplicate parts the earlier entry wins.
		/// </summary>
		[Header("Gizmo representations for each body part")]
		public List<GizmoDetail> ikGizmos = null;

		[Header("Shader used when Show Obi Debug is enabled")]
		public Shader obiParticleDebugShader = null;

		/// <summary>
		/// Unity does not serialize static fields, so these strings and every static field below
		/// take their values only from these initializers and are never read from the component's
		/// saved data.
		/// </summary>
		public static string worldEnvironmentSystemNamePrefix = "env_";
		public static string worldEnvironmentSystemExportPath = "Assets/Prefabs/_World/Environment/LightSettings";

		public static string settingsPath = "Assets/Editor/";
		public static string globalEditorSettingsPrefabName = "GlobalEditorSettings";
		public static string OfficalUserName = "official";

		/// <summary>
		/// Header affects only how serialized fields are drawn in the Inspector; on these static
		/// fields it has no visible effect.
		/// </summary>
		[Header("Where the editor only helper scenes live")]
		public static string editorOnlyScenePath = "Assets/Scenes/Test_Scenes/Misc";
		public static string prefabEditorSceneName = "PrefabEditorBaseScene";
		public static string environmentEditorSceneName = "EnvironmentEditorBaseScene";

		[Header("Where the new scene templates live")]
		public static string NewSceneTemplateFolder = "Assets/Scenes/_MasterGameDefinition/_NewSceneData";
		public static string NewSceneTemplateSceneName = "_NewSceneTemplate";
		public static string NewSubSceneTemplateFolder = "Assets/Scenes/_MasterGameDefinition/_NewSceneData/_NewSubSceneTemplate";
		public static string NewSubSceneTemplateSceneName = "NewSubSceneTemplate";
		public static string NewWIPSubSceneTemplateSceneName = "NewWIPSubSceneTemplate";

		[Header("Build Machine")]
		public static string buildMachineDeviceName = "buildhost.example";
		/// <summary>
		/// Verbatim @ strings keep each backslash literal; this folder is a local drive path, while
		/// the next two values point to the same tree through a network share path.
		/// </summary>
		public static string buildMachineLocalBuildFolder = @"c:\public\buildmachine\builds";
		public static string buildMachineBuildsFolder = @"\\buildhost.example\public\buildmachine\builds";
		public static string buildMachineBuildRequestFile = @"\\buildhost.example\public\buildmachine\messages\request_build.txt";
		/// <summary>
		/// These three values are bare file names with no folder part.
		/// </summary>
		public static string buildMachineBuildInfoFile = "build_info.txt";
		public static string buildMachineBuildGameConfigFile = "game_config.txt";
		public static string buildMachineLaunchGameFile = "launch_game.bat";
		/// <summary>
		/// Each array element is one line of a batch file; inside a verbatim string a doubled quote
		/// yields a single quote, so the first line sets folder to the current directory wrapped in
		/// quotes and the second passes it as the project path.
		/// </summary>
		public static string[] buildMachineLaunchGameFileContents = 
		{
				@"set folder=""%CD%""",
				@"somerville.exe -projectpath %folder%"
		};
		
		public static string buildMachineLaunchGameTestFile = "launch_game_test.bat";
		/// <summary>
		/// Same as the launch script, except the first line changes into the folder given as the
		/// script's first argument, %1, before capturing %CD%, and the launch line adds a -test
		/// switch.
		/// </summary>
		public static string[] buildMachineLaunchGameTestFileContents = 
		{
				@"cd ""%1""",
				@"set folder=""%CD%""",
				@"somerville.exe -projectpath %folder% -test"
		};
		
		public static string WIPScenesFolder = "scenes_WorkInProgressOnly";
		public static string IconPath = "Assets/Gizmos/Brivatia/HelperUI";

		public enum eIKPreviewCharacter
		{
			None,
			John,
			Erik
		}

		/// <summary>
		/// The single instance that every static accessor here reads; while it is null or
		/// destroyed, they all report no settings.
		/// </summary>
		static GlobalEditorSettings cachedSettings = null;
		/// <summary>
		/// UnityEngine.Object overloads !=, so a reference to a destroyed component compares equal
		/// to null and this returns false after destruction as well as before any assignment.
		/// </summary>
		public static bool IsInitialised {
			get {
				return cachedSettings != null;
			}
		}

		public static GlobalEditorSettings Settings
		{
			get
			{
				// Unity's implicit bool conversion is false for both a null reference and a
				// destroyed object; returning a literal null in both cases means callers using ?.
				// or is null checks see a plain null instead of a destroyed object.
				if (!cachedSettings)
				{
					return null;
				}
				return cachedSettings;
			}
		}

		/// <summary>
		/// Returns the cached field as is, without the check in Settings, so after destruction this
		/// can hand back a non-null reference that Unity treats as null.
		/// </summary>
		public static GlobalEditorSettings GetSettings()
		{
			return cachedSettings;
		}

		/// <summary>
		/// Joins with a forward slash and adds no extension. For example, "add.png" gives
		/// "Assets/Gizmos/Brivatia/HelperUI/add.png".
		/// </summary>
		public static string MakeHelperIconFileName(string iconname)
		{
			return $"{IconPath}/{iconname}";
		}

		/// <summary>
		/// Each of these getters reads Settings twice: once for the check and once for the field. A
		/// null result means either no cached settings or an empty field on the component.
		/// </summary>
		public static Mesh CapsuleMesh {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.capsuleMesh;
			}
		}
		public static Mesh SphereMesh {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.sphereMesh;
			}
		}

		public static Mesh SphereCastMesh {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.sphereCastMesh;
			}
		}
		public static Material SphereCastMaterial {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.sphereCastMaterial;
			}
		}
		public static Material SphereCastHitMaterial {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.sphereCastHitMaterial;
			}
		}

		public static Mesh PathNodeMesh {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.pathNodeMesh;
			}
		}
		public static Material PathNodeMaterial {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.pathNodeMaterial;
			}
		}

		/// <summary>
		/// Returns true whenever settings are cached, even if the prefab field is unassigned, so
		/// true does not guarantee a non-null out value; on false the out parameter is set to null
		/// because C# requires it to be assigned on every path.
		/// </summary>
		public static bool GetSceneVisualisationData(
			out GameObject boxColliderPrefab
		) {
			if (Settings)
			{
				boxColliderPrefab = Settings.boxColliderVisualisationPrefab;
				return true;
			}

			boxColliderPrefab = null;
			return false;
		}

		/// <summary>
		/// As with GetSceneVisualisationData, the bool reports only whether settings are cached;
		/// mesh and material may still be null when true is returned, and both are set to null on
		/// false.
		/// </summary>
		public static bool GetGroupWayPointDetails(
			out Mesh mesh, out Material material
		) {
			if (Settings)
			{
				mesh = Settings.groupWayPointMesh;
				material = Settings.groupWayPointMaterial;
				return true;
			}

			mesh = null;
			material = null;
			return false;
		}
		
		public static GameObject DefaultIKPose {
			get {
				if (!Settings) {
					return null;
				}
				return Settings.ikDefaultPose;
			}
		}
	
		/// <summary>
		/// Returns the spawner selection material, or null when settings are missing or the field
		/// is empty.
		/// </summary>
		public static Material GetSelectionMaterial()
		{
			if (!Settings)
			{
				return null;
			}
			return Settings.spawnerSelectedMaterial;
		}

		public static IKPoseMannequinToolParent IKToolPrefab
		{
			get {
				if (!Settings) {
					return null;
				}
				return Settings.ikToolPrefab;
			}
		}
		public static IKPoseMannequinToolParent IKToolPrefabErik
		{
			get {
				if (!Settings) {
					return null;
				}
				return Settings.iKToolPrefabErik;
			}
		}

		/// <summary>
		/// Serializable so ikGizmos shows each body part, its drawing and its start position as an
		/// editable row in the Inspector.
		/// </summary>
		[System.Serializable]
		public class GizmoDetail {
			public BipedIKLerp.eIKPart part;
			public GizmoDrawing drawing;
			public Vector3 startPosition;
		};

		
		/// <summary>
		/// Returns null in two cases: no cached settings, or no entry for the part. With settings
		/// present, ikGizmos must be non-null, because a foreach over a null list throws. For
		/// example, with entries for parts A, B and A, asking for A returns the first A entry and
		/// stops there.
		/// </summary>
		public static GizmoDetail FindIKEditorInfo(BipedIKLerp.eIKPart part)
		{
			if (Settings)
			{
				foreach (var detail in Settings.ikGizmos)
				{
					if (detail.part == part)
					{
						return detail;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// These one-line getters copy Settings into a local first, so the cached-instance check
		/// and the destroyed-object test run once per access; the result is the field's texture, or
		/// null when no settings are cached.
		/// </summary>
		public static Texture MakeBuildIcon { get {var settings=Settings; if(!settings){return null;}return settings.makeBuildIcon;} }

		public static Texture MakeBuildIconXbox { get { var settings = Settings; if (!settings) { return null; } return settings.makeBuildIconXbox; } }
		public static Texture MakeBuildIconXboxX { get { var settings = Settings; if (!settings) { return null; } return settings.makeBuildIconXboxX; } }

		public static Texture AssetIcon { get {var settings=Settings; if(!settings){return null;}return settings.assetIcon;} }
		public static Texture InBuildIcon { get {var settings=Settings; if(!settings){return null;}return settings.inBuildIcon;} }
		public static Texture FSMIcon { get {var settings=Settings; if(!settings){return null;}return settings.fsmIcon;} }
		public static Texture ShapeIcon { get {var settings=Settings; if(!settings){return null;}return settings.shapeIcon;} }

		public static Texture PlayIcon { get {var settings=Settings; if(!settings){return null;}return settings.playIcon;} }
		public static Texture PauseIcon { get {var settings=Settings; if(!settings){return null;}return settings.pauseIcon;} }
		public static Texture StopIcon { get {var settings=Settings; if(!settings){return null;}return settings.stopIcon;} }
		public static Texture FBXIcon { get {var settings=Settings; if(!settings){return null;}return settings.fbxIcon;} }
		public static Texture NotepadIcon { get {var settings=Settings; if(!settings){return null;}return settings.notepadIcon;} }
		public static Texture CameraTripodIcon { get {var settings=Settings; if(!settings){return null;}return settings.cameraTripodIcon;} }
		public static Texture CameraIcon { get {var settings=Settings; if(!settings){return null;}return settings.cameraIcon;} }
		public static Texture CameraPathIcon { get {var settings=Settings; if(!settings){return null;}return settings.cameraPathIcon;} }
		public static Texture GlobalCameraMixerIcon { get {var settings=Settings; if(!settings){return null;}return settings.globalCameraMixerIcon;} }
		public static Texture CameraDollyTrackIcon { get {var settings=Settings; if(!settings){return null;}return settings.cameraDollyTrackIcon;} }
		public static Texture DebugIcon { get {var settings=Settings; if(!settings){return null;}return settings.debugIcon;} }
		public static Texture WarningIcon { get {var settings=Settings; if(!settings){return null;}return settings.warningIcon;} }
		public static Texture MainSceneIcon { get {var settings=Settings; if(!settings){return null;}return settings.mainSceneIcon;} }
		public static Texture SubSceneIcon { get {var settings=Settings; if(!settings){return null;}return settings.subSceneIcon;} }
		public static Texture NotJoinedIcon { get {var settings=Settings; if(!settings){return null;}return settings.notJoinedIcon;} }
		public static Texture JoinedIcon { get {var settings=Settings; if(!settings){return null;}return settings.joinedIcon;} }
		public static Texture PencilIcon { get {var settings=Settings; if(!settings){return null;}return settings.pencilIcon;} }
		public static Texture FPSIcon { get {var settings=Settings; if(!settings){return null;}return settings.fpsIcon;} }
		public static Texture PathIcon { get {var settings=Settings; if(!settings){return null;}return settings.pathIcon;} }
		public static Texture AudioIcon { get {var settings=Settings; if(!settings){return null;}return settings.audioIcon;} }
		public static Texture ControllerIcon { get {var settings=Settings; if(!settings){return null;}return settings.controllerIcon;} }
		public static Texture StreamingIcon { get {var settings=Settings; if(!settings){return null;}return settings.streamingIcon;} }
		public static Texture IKIcon { get {var settings=Settings; if(!settings){return null;}return settings.ikIcon;} }
		public static Texture CharacterIcon { get {var settings=Settings; if(!settings){return null;}return settings.characterIcon;} }
		public static Texture GraphIcon { get {var settings=Settings; if(!settings){return null;}return settings.graphIcon;} }
		public static Texture ZoneIcon { get {var settings=Settings; if(!settings){return null;}return settings.zoneIcon;} }
		public static Texture SearchIcon { get {var settings=Settings; if(!settings){return null;}return settings.searchIcon;} }
		public static Texture ApplyIcon { get {var settings=Settings; if(!settings){return null;}return settings.applyIcon;} }
		public static Texture RefreshIcon { get {var settings=Settings; if(!settings){return null;}return settings.refreshIcon;} }
		public static Texture NamedReferenceIcon { get {var settings=Settings; if(!settings){return null;}return settings.namedReferenceIcon;} }
		public static Texture GoldStarIcon { get {var settings=Settings; if(!settings){return null;}return settings.goldStarIcon;} }
		public static Texture NonGoldStarIcon { get {var settings=Settings; if(!settings){return null;}return settings.nonGoldStarIcon;} }
		public static Texture AnimationIcon { get {var settings=Settings; if(!settings){return null;}return settings.animationIcon;} }
		public static Texture BuildInProgressIcon { get {var settings=Settings; if(!settings){return null;}return settings.buildInProgressIcon;} }
		public static Texture BuildFailedIcon { get {var settings=Settings; if(!settings){return null;}return settings.buildFailedIcon;} }
		public static Texture BuildSuccessIcon { get {var settings=Settings; if(!settings){return null;}return settings.buildSuccessIcon;} }
		public static Texture AutoBuildIcon { get {var settings=Settings; if(!settings){return null;}return settings.autoBuildIcon;} }
		public static Texture CheckBoxIcon { get {var settings=Settings; if(!settings){return null;}return settings.checkBoxIcon;} }
		public static Texture CheckBoxTickIcon { get {var settings=Settings; if(!settings){return null;}return settings.checkBoxTickIcon;} }
		public static Texture CheckBoxCrossIcon { get {var settings=Settings; if(!settings){return null;}return settings.checkBoxCrossIcon;} }
		public static Texture RadarIcon { get {var settings=Settings; if(!settings){return null;}return settings.radarIcon;} }
		public static Texture AddIcon { get {var settings=Settings; if(!settings){return null;}return settings.addIcon;} }
		public static Texture DeleteIcon { get {var settings=Settings; if(!settings){return null;}return settings.deleteIcon;} }
		public static Texture UpIcon { get {var settings=Settings; if(!settings){return null;}return settings.upIcon;} }
		public static Texture DownIcon { get {var settings=Settings; if(!settings){return null;}return settings.downIcon;} }
		public static Texture LightingIcon { get {var settings=Settings; if(!settings){return null;}return settings.lightingIcon;} }
		public static Texture LightingCrossIcon { get {var settings=Settings; if(!settings){return null;}return settings.lightingCrossIcon;} }
		public static Texture LightingTickIcon { get {var settings=Settings; if(!settings){return null;}return settings.lightingTickIcon;} }
		public static Texture ExternalToolIcon { get {var settings=Settings; if(!settings){return null;}return settings.externalToolIcon;} }
		public static Texture AimIcon { get {var settings=Settings; if(!settings){return null;}return settings.aimIcon;} }
		public static Texture CarryIcon { get {var settings=Settings; if(!settings){return null;}return settings.carryIcon;} }
		public static Texture ThrowIcon { get {var settings=Settings; if(!settings){return null;}return settings.throwIcon;} }
		public static Texture RestrictIcon { get {var settings=Settings; if(!settings){return null;}return settings.restrictIcon;} }
		public static Texture ProbuilderIcon { get {var settings=Settings; if(!settings){return null;}return settings.probuilderIcon;} }
		public static Texture SpawnerIcon { get {var settings=Settings; if(!settings){return null;}return settings.spawnerIcon;} }
		public static Texture SpawnerOpenIcon { get {var settings=Settings; if(!settings){return null;}return settings.spawnerOpenIcon;} }
		public static Texture SpawnerClosedIcon { get {var settings=Settings; if(!settings){return null;}return settings.spawnerClosedIcon;} }
		public static Texture SpawnerTimerIcon { get {var settings=Settings; if(!settings){return null;}return settings.spawnerTimerIcon;} }
		public static Texture DefaultSceneIcon { get {var settings=Settings; if(!settings){return null;}return settings.defaultSceneIcon;} }
		public static Texture BrainIcon { get {var settings=Settings; if(!settings){return null;}return settings.brainIcon;} }
		public static Texture CreateIKPosesIcon { get {var settings=Settings; if(!settings){return null;}return settings.createIKPosesIcon;} }
		public static Texture LoadMainSceneIcon { get {var settings=Settings; if(!settings){return null;}return settings.loadMainSceneIcon;} }
		public static Texture LoadAllScenesIcon { get {var settings=Settings; if(!settings){return null;}return settings.loadAllScenesIcon;} }
		public static Texture UnloadAllScenesIcon { get {var settings=Settings; if(!settings){return null;}return settings.unloadAllScenesIcon;} }
		public static Texture LoadSceneAdditiveIcon { get {var settings=Settings; if(!settings){return null;}return settings.loadSceneAdditiveIcon;} }
		public static Texture BadPrefabIcon { get {var settings=Settings; if(!settings){return null;}return settings.badPrefabIcon;} }

		public static Shader ObiParticleDebugShader { get { return null; } }

		/// <summary>
		/// Serializable so subSceneIcons can be filled in the Inspector; each entry carries a base
		/// name, a Texture2D icon and a flag named stripBaseName.
		/// </summary>
		[System.Serializable]
		public class IconInfo
		{
			public string baseName;
			public Texture2D icon;
			public bool stripBaseName;
		};

	}
}
