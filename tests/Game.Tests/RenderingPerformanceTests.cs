// Rendering performance and platform scaling - distance LOD, platform enablers, camera occlusion lists,
// frustum-culled lights and sleeping cameras.
using System.Collections.Generic;
using brivatia;
using Cinemachine;
using UnityEngine;
using Xunit;
using Platform = brivatia.PlatformSettings.ePlatform;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class RenderingPerformanceTests
    {
        static GameObject LodMesh(Vector3 position)
        {
            GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.position = position;
            cube.AddComponent<LODClientMesh>();
            return cube;
        }

        static Light LodLight(Vector3 position)
        {
            GameObject go = new GameObject("PointLight");
            go.transform.position = position;
            Light light = go.AddComponent<Light>();
            light.type = LightType.Point;
            go.AddComponent<LODClientLight>();
            return light;
        }

        [Fact]
        public void LodShowsOnlyMeshesAndLightsNearThePlayer()
        {
            using (BootedGame game = new BootedGame())
            {
                // The player starts near the origin, so the meshes are 10 m and 90 m away and the
                // light 20 m.
                GameObject near = LodMesh(new Vector3(10f, 0f, 0f));
                GameObject far = LodMesh(new Vector3(90f, 0f, 0f));
                Light light = LodLight(new Vector3(20f, 0f, 0f));
                game.Frames(2);

                Assert.True(near.activeSelf);
                Assert.False(far.activeSelf);
                Assert.True(light.enabled);

                // After teleporting to x = 90, the near mesh is 80 m away, the far mesh 0 m and
                // the light 70 m. The results flip accordingly.
                game.Player.OnTeleport(new Vector3(90f, 1f, 0f), Quaternion.identity);
                game.Frames(2);

                Assert.False(near.activeSelf);
                Assert.True(far.activeSelf);
                Assert.False(light.enabled);
            }
        }

        /// <summary>
        /// Real leaves the platform as detected; the other two force how the game sees it.
        /// </summary>
        public enum Setting
        {
            Real,
            RuntimeOverrideXboxSeriesS,
            LowestGraphicsQuality
        }

        [Theory]
        [InlineData(PlatformEnablerBase.eTest.IsOneOfPlatforms, Platform.XboxSeriesS, Setting.Real, 1, false)]
        [InlineData(PlatformEnablerBase.eTest.IsOneOfPlatforms, Platform.XboxSeriesS, Setting.RuntimeOverrideXboxSeriesS, 1, true)]
        [InlineData(PlatformEnablerBase.eTest.IsNotOneOfPlatforms, Platform.XboxSeriesS, Setting.Real, 1, true)]
        [InlineData(PlatformEnablerBase.eTest.IsOneOfPlatforms, Platform.XboxOneBase, Setting.LowestGraphicsQuality, 1, true)]
        [InlineData(PlatformEnablerBase.eTest.SupportsGraphicsLevel, Platform.None, Setting.Real, 5, true)]
        [InlineData(PlatformEnablerBase.eTest.DoesNotSupportGraphicsLevel, Platform.None, Setting.Real, 6, true)]
        public void PlatformEnablersSwitchTheirObjectsByTheCurrentPlatform(PlatformEnablerBase.eTest test, Platform listed, Setting setting, int featureLevel, bool passes)
        {
            using (BootedGame game = new BootedGame())
            {
                AppManagerSomerville app = AppManagerSomerville.singleton;
                if (setting == Setting.RuntimeOverrideXboxSeriesS)
                {
                    app.RuntimeOverridePlatformSettings = Platform.XboxSeriesS;
                }
                else if (setting == Setting.LowestGraphicsQuality)
                {
                    // With two entries, index 0 is the lowest quality.
                    app.graphicsManager._qualitySettings = new List<string> { "Low", "High" };
                    app.graphicsManager.SetGraphicsQuality(0);
                }

                GameObject go = new GameObject("Enabler");
                // Kept inactive until its test, lists and level are all set, so the enabler acts
                // once on the full setup.
                go.SetActive(false);
                PlatformEnabler enabler = go.AddComponent<PlatformEnabler>();
                enabler.test = test;
                enabler.platforms = new List<Platform> { listed };
                // The new save's default graphics option (1) supports feature levels up to 5.
                enabler.featureGraphicsLevel = featureLevel;
                GameObject extraDetail = new GameObject("ExtraDetail");
                GameObject fallback = new GameObject("Fallback");
                enabler.enable = new List<GameObject> { extraDetail };
                enabler.disable = new List<GameObject> { fallback };
                go.SetActive(true);
                game.Frames(1);

                Assert.Equal(passes, extraDetail.activeSelf);
                Assert.Equal(!passes, fallback.activeSelf);
            }
        }

        /// <summary>A camera's occlusion lists, naming their objects through NamedReferences.</summary>
        static CameraOcclusionManager CameraLists(bool live, GameObject[] enable, GameObject[] disable)
        {
            CameraOcclusionManager manager = new GameObject("VCam").AddComponent<CameraOcclusionManager>();
            // A camera counts as live while its blend lies in the range: zero blend is inside [0, 1].
            manager.activeBlendRange = live ? new Vector2(0f, 1f) : new Vector2(0.01f, 1f);
            manager.objectsToEnable = Named(enable);
            manager.objectsToDisable = Named(disable);
            return manager;
        }

        static List<NamedReference> Named(GameObject[] objects)
        {
            List<NamedReference> list = new List<NamedReference>();
            foreach (GameObject go in objects)
            {
                NamedReferenceInstance instance = go.GetComponent<NamedReferenceInstance>();
                // An object already named reuses its reference. Vista is on two cameras' lists and
                // must map to one reference.
                if (instance == null)
                {
                    // Inactive while the instance gets its reference, so its startup sees the
                    // reference set.
                    go.SetActive(false);
                    instance = go.AddComponent<NamedReferenceInstance>();
                    instance.namedReference = ScriptableObject.CreateInstance<NamedReference>();
                    instance.namedReference.name = go.name;
                    go.SetActive(true);
                }
                list.Add(instance.namedReference);
            }
            return list;
        }

        [Fact]
        public void OcclusionListsOfLiveCamerasSwitchObjectsAndAnEnableWinsOverADisable()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject room = new GameObject("Room");
                GameObject corridor = new GameObject("Corridor");
                GameObject vista = new GameObject("Vista");

                // Vista is disabled by one live camera and enabled by another, so the enable wins.
                // Room is only disabled by a camera outside its blend range, so that list is
                // ignored.
                CameraLists(true, new[] { room }, new[] { corridor, vista });
                CameraLists(true, new[] { vista }, new GameObject[0]);
                CameraLists(false, new GameObject[0], new[] { room });
                game.Frames(3);

                Assert.True(room.activeSelf);
                Assert.False(corridor.activeSelf);
                Assert.True(vista.activeSelf);
            }
        }

        [Fact]
        public void FrustumLightsOutsideTheCameraViewAreSwitchedOff()
        {
            using (BootedGame game = new BootedGame())
            {
                Camera camera = AppManager.MainCamera;
                // At the origin looking down +z: lights at z = 20 are in view, and lights at z =
                // -20 are behind.
                camera.transform.position = Vector3.zero;
                camera.transform.rotation = Quaternion.identity;
                new GameObject("FrustumLights").AddComponent<FrustumLightManager>();
                Light ahead = FrustumLight(LightType.Point, new Vector3(0f, 0f, 20f), 2f);
                Light behind = FrustumLight(LightType.Spot, new Vector3(0f, 0f, -20f), 2f);
                // Its 30 m range from z = -20 reaches z = 10, into the view, so it stays on
                // although its centre is behind.
                Light behindButReaching = FrustumLight(LightType.Point, new Vector3(0f, 0f, -20f), 30f);
                // A directional light has no position in the view test and stays on wherever it
                // sits.
                Light sun = FrustumLight(LightType.Directional, new Vector3(0f, 0f, -20f), 2f);
                game.Frames(2);

                Assert.True(ahead.enabled);
                Assert.False(behind.enabled);
                Assert.True(behindButReaching.enabled);
                Assert.True(sun.enabled);
            }
        }

        static Light FrustumLight(LightType type, Vector3 position, float range)
        {
            GameObject go = new GameObject(type + "Light");
            go.transform.position = position;
            Light light = go.AddComponent<Light>();
            light.type = type;
            light.range = range;
            go.AddComponent<FrustumLightControl>();
            return light;
        }

        [Fact]
        public void AStillCameraSleepsAfterItsIdleFramesAndWakesWhenMoved()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("SecurityCamera");
                go.SetActive(false);
                CameraSleeper sleeper = go.AddComponent<CameraSleeper>();
                sleeper.unityCamera = go.AddComponent<Camera>();
                go.SetActive(true);

                // One frame short of the idle count it is still awake. Two more frames allow a
                // frame of slack before it sleeps.
                game.Frames(sleeper._sleepOnIdleCount - 1);
                Assert.True(sleeper.unityCamera.enabled);
                game.Frames(2);
                Assert.False(sleeper.unityCamera.enabled);

                // Any movement of the camera counts as activity and wakes it on the next frame.
                go.transform.position += Vector3.right;
                game.Frames(1);
                Assert.True(sleeper.unityCamera.enabled);
            }
        }
    }
}
