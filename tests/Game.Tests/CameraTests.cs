// Camera control (CameraManager, CameraDetails, CameraSettings zones, CameraZoneBase, GlobalCameraMixer).
using brivatia;
using Cinemachine;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class CameraTests
    {
        /// <summary>The game camera's rig, as the start holds it: the camera-rig brain on the in-game camera, and the
        /// side-on camera of the game status's camera manager (its CameraDetails, with look and follow targets).</summary>
        sealed class Rig
        {
            public CameraManager manager;
            public CinemachineBrain brain;
            public CinemachineVirtualCamera sideOn;
            public CameraDetails details;
        }

        static Rig GameRig()
        {
            Rig rig = new Rig();
            rig.manager = AppManagerSomerville.singleton.gameStatus.cameraManager;
            rig.brain = AppManagerSomerville.singleton.inGameCamera.GetComponent<CinemachineBrain>();
            rig.details = rig.manager.GetSideOnCameraDetails();
            rig.sideOn = rig.details.cinemachineCamera;
            return rig;
        }

        static CinemachineVirtualCamera VirtualCamera(string name)
        {
            CinemachineVirtualCamera cam = new GameObject(name).AddComponent<CinemachineVirtualCamera>();
            cam.Priority = CameraManager.InactiveCameraPriority;
            return cam;
        }

        static Vector3 PlayerPosition
        {
            get { return AppManagerSomerville.Helper_PlayerEntity.transform.position; }
        }

        /// <summary>A camera zone of one cuboid centred at `centre`, switching to its own virtual camera.</summary>
        static CameraZoneBase CameraZone(string name, Vector3 centre, CinemachineVirtualCamera camera)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = centre;
            go.transform.localScale = new Vector3(6f, 6f, 6f);
            ShapeCollection shapes = go.AddComponent<ShapeCollection>();
            shapes.shapes.Add(go.AddComponent<ShapeCuboid>());
            CameraZoneBase zone = go.AddComponent<CameraZoneBase>();
            zone.ZoneCamera = camera;
            go.SetActive(true);
            return zone;
        }

        /// <summary>The in-game camera follows the player side on, at the camera manager's side-on offset, looking at
        /// the player; it keeps following when the player is moved.</summary>
        [Fact]
        public void TheInGameCameraFollowsThePlayerSideOn()
        {
            using (BootedGame game = new BootedGame())
            {
                Rig rig = GameRig();
                Transform camera = AppManagerSomerville.singleton.inGameCamera.transform;
                game.Frames(2);
                Assert.Same(rig.sideOn, rig.brain.ActiveVirtualCamera);

                game.Player.transform.position += new Vector3(5f, 0f, 2f);
                game.Frames(2);
                Vector3 offset = Quaternion.AngleAxis(90f, Vector3.up) * rig.manager.cameraOffsetSideOnPath;
                Assert.True(Vector3.Distance(PlayerPosition + offset, camera.position) < 0.01f);
                Assert.True(Vector3.Angle(PlayerPosition - camera.position, camera.forward) < 0.1f);
            }
        }

        /// <summary>A soft reset behind a level fade stops a running camera shake and gives the side-on camera its own
        /// noise back.</summary>
        [Fact]
        public void ASoftResetStopsTheCameraShake()
        {
            using (BootedGame game = new BootedGame())
            {
                Rig rig = GameRig();
                NoiseSettings shake = ScriptableObject.CreateInstance<NoiseSettings>();
                rig.manager.TriggerCameraShake(shake, 2f, 3f);
                game.Frames(2);
                CinemachineBasicMultiChannelPerlin noise = rig.sideOn.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
                Assert.Same(shake, noise.m_NoiseProfile);

                AppManagerSomerville.singleton.DoSoftGameResetDuringFadedLevelTransition();
                game.Frames(2);
                Assert.Equal(CameraManager.eCameraShake.None, rig.manager.m_CameraShake);
                Assert.Null(noise.m_NoiseProfile);
            }
        }

        [Fact]
        public void EnteringACameraZoneMakesItsCameraLive()
        {
            using (BootedGame game = new BootedGame())
            {
                Rig rig = GameRig();
                game.Frames(2);
                Assert.Same(rig.sideOn, rig.brain.ActiveVirtualCamera);

                CinemachineVirtualCamera bridge = VirtualCamera("vCam Bridge");
                CameraZone("Zone Bridge", PlayerPosition + new Vector3(20f, 0f, 0f), bridge);
                game.Frames(3);
                Assert.Same(rig.sideOn, rig.brain.ActiveVirtualCamera);

                game.Player.transform.position += new Vector3(20f, 0f, 0f);
                game.Frames(3);
                Assert.Same(bridge, rig.brain.ActiveVirtualCamera);
                Assert.Equal(CameraManager.eMode.ExternalCameraInUse, rig.manager.currentMode);
                Assert.Equal(CameraManager.InactiveCameraPriority, rig.sideOn.Priority);
            }
        }

        /// <summary>The side-on camera follows the player at the yaw of the camera-settings zone it is in: the
        /// default side-on yaw outside any zone, the zone's bespoke yaw or its own facing, turned 180 on request.</summary>
        [Theory]
        [InlineData(false, CameraSettings.eCameraStyle.StaticSideOnUsingBespokeYaw, false, 90f)]
        [InlineData(true, CameraSettings.eCameraStyle.StaticSideOnUsingBespokeYaw, false, 30f)]
        [InlineData(true, CameraSettings.eCameraStyle.StaticSideOnUsingBespokeYaw, true, 210f)]
        [InlineData(true, CameraSettings.eCameraStyle.SideOnPathFollowingMode, false, 45f)]
        public void SideOnCameraFollowsThePlayerAtTheZoneYaw(bool inZone, CameraSettings.eCameraStyle style, bool flip, float expectedYaw)
        {
            using (BootedGame game = new BootedGame())
            {
                Rig rig = GameRig();
                GameObject zone = new GameObject("CameraSettingsZone");
                zone.SetActive(false);
                zone.transform.position = PlayerPosition + (inZone ? Vector3.zero : new Vector3(30f, 0f, 0f));
                zone.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
                zone.transform.localScale = new Vector3(6f, 6f, 6f);
                zone.AddComponent<ShapeCuboid>().tags.Add("is_camera_zone");
                CameraSettings settings = zone.AddComponent<CameraSettings>();
                settings.cameraStyle = style;
                settings.bespokeCameraYaw = 30f;
                settings.flipView180 = flip;
                zone.SetActive(true);
                game.Frames(3);

                Vector3 expectedFollow = PlayerPosition + Quaternion.AngleAxis(expectedYaw, Vector3.up) * rig.details.followOffset;
                Assert.Equal(expectedYaw, Mathf.Repeat(CameraManager.GetStyleYaw(CameraManager.eStyle.SideOn), 360f), 3);
                Assert.True(Vector3.Distance(expectedFollow, rig.details.cinemachineFollowTransform.position) < 0.01f);
            }
        }

        [Fact]
        public void DeactivatingTheExternalCameraReturnsToThePreviousMode()
        {
            using (BootedGame game = new BootedGame())
            {
                Rig rig = GameRig();
                game.Frames(2);
                CinemachineVirtualCamera timeline = VirtualCamera("vCam Timeline");
                CinemachineVirtualCamera other = VirtualCamera("vCam Other");
                rig.manager.ActivateExternalCamera(timeline, CameraManager.eExternalCameraType.Timeline);
                game.Frames(1);
                Assert.Same(timeline, rig.brain.ActiveVirtualCamera);

                other.Priority = CameraManager.ActiveCameraPriority - 1;
                rig.manager.DeactivateExternalCamera(other);
                Assert.Equal(CameraManager.InactiveCameraPriority, other.Priority);
                Assert.Equal(CameraManager.eMode.ExternalCameraInUse, rig.manager.currentMode);

                rig.manager.DeactivateExternalCamera(timeline);
                game.Frames(1);
                Assert.Equal(CameraManager.eMode.SideOnPathFollowingMode, rig.manager.currentMode);
                Assert.Equal(CameraManager.eExternalCameraType.None, rig.manager.ExternalCameraMode);
                Assert.Same(rig.sideOn, rig.brain.ActiveVirtualCamera);
            }
        }

        /// <summary>The global mixer, on a mixing camera of the level, takes over the game camera while the player is
        /// in one of its 3D camera zones, blending that zone's camera in; leaving the zone hands the camera back, in the
        /// zone's own transition (here none: a cut), which the mixer sets in the brain's blend to the default camera.</summary>
        [Fact]
        public void TheGlobalMixerBlendsInTheCameraOfTheZoneThePlayerIsIn()
        {
            using (BootedGame game = new BootedGame())
            {
                try
                {
                    Rig rig = GameRig();
                    GameObject mixerObject = new GameObject("GlobalCameraMixer");
                    mixerObject.SetActive(false);
                    CinemachineMixingCamera mixing = mixerObject.AddComponent<CinemachineMixingCamera>();
                    mixing.Priority = CameraManager.InactiveCameraPriority;
                    mixerObject.AddComponent<GlobalCameraMixer>();
                    CinemachineVirtualCamera hall = VirtualCamera("vCam Hall");
                    hall.transform.SetParent(mixerObject.transform, false);

                    GameObject zoneObject = new GameObject("CameraZone3D Hall");
                    zoneObject.SetActive(false);
                    zoneObject.transform.position = PlayerPosition;
                    zoneObject.transform.localScale = new Vector3(6f, 6f, 6f);
                    CameraZone3D zone = zoneObject.AddComponent<CameraZone3D>();
                    zone.m_Camera = hall;
                    zone.m_OverrideDefaultCameraTransition = true;
                    zoneObject.SetActive(true);
                    mixerObject.SetActive(true);
                    game.Frames(60);

                    Assert.Same(mixing, rig.brain.ActiveVirtualCamera);
                    Assert.Equal(CameraManager.eExternalCameraType.Global, rig.manager.ExternalCameraMode);
                    Assert.Equal(1f, mixing.GetWeight(hall));

                    game.Player.transform.position += new Vector3(30f, 0f, 0f);
                    game.Frames(3);
                    Assert.Same(rig.sideOn, rig.brain.ActiveVirtualCamera);
                    Assert.False(rig.brain.IsBlending);
                    Assert.Equal(0f, mixing.GetWeight(hall));
                }
                finally
                {
                    // The mixer's "in use" flag is a static the game never clears; the next boot in this process
                    // starts without a mixer.
                    GlobalCameraMixer.GlobalCameraMixerActive = false;
                }
            }
        }

        /// <summary>A 3D-zone camera only gives way to another 3D-zone camera.</summary>
        [Theory]
        [InlineData(CameraManager.eExternalCameraType.Zone_3D, CameraManager.eExternalCameraType.Path_2D, false)]
        [InlineData(CameraManager.eExternalCameraType.Zone_3D, CameraManager.eExternalCameraType.Zone_3D, true)]
        [InlineData(CameraManager.eExternalCameraType.Path_2D, CameraManager.eExternalCameraType.Zone_3D, true)]
        public void AZone3DCameraOnlyGivesWayToAnotherZone3DCamera(CameraManager.eExternalCameraType first, CameraManager.eExternalCameraType second, bool secondTakesOver)
        {
            using (BootedGame game = new BootedGame())
            {
                Rig rig = GameRig();
                game.Frames(2);
                CinemachineVirtualCamera a = VirtualCamera("vCam A");
                CinemachineVirtualCamera b = VirtualCamera("vCam B");
                rig.manager.ActivateExternalCamera(a, first);
                rig.manager.ActivateExternalCamera(b, second);
                game.Frames(1);

                Assert.Same(secondTakesOver ? b : a, rig.brain.ActiveVirtualCamera);
                Assert.Same(secondTakesOver ? b : a, rig.manager.ActiveExternalCamera);
                Assert.Equal(secondTakesOver ? second : first, rig.manager.ExternalCameraMode);
            }
        }
    }
}
