// Lighting, environment and wind: presets blend onto the key light, flicker, wind zones and shape volumes.
using System;
using System.Collections.Generic;
using System.Reflection;
using brivatia;
using Brivatia;
using Host;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class LightingTests
    {
        /// <summary>
        /// The level's lighting rig as the level scene holds it, made when that scene loads (so it wakes before the
        /// game is ready, as a level's objects do): the world environment system with its default preset, the
        /// global lighting manager and the live key light it drives.
        /// </summary>
        sealed class LitLevel : IDisposable
        {
            public Light keyLight;
            public GlobalEnvironmentalLightingManager manager;
            readonly UnityEngine.Events.UnityAction<Scene, LoadSceneMode> m_Listener;

            public LitLevel()
            {
                m_Listener = OnLoaded;
                SceneManager.sceneLoaded += m_Listener;
            }

            void OnLoaded(Scene scene, LoadSceneMode mode)
            {
                if (scene.name != BootAssets.LevelSceneName)
                {
                    return;
                }
                GameObject root = new GameObject("WorldEnvironmentSystem");
                root.SetActive(false);
                WorldEnvironmentSystem world = root.AddComponent<WorldEnvironmentSystem>();
                world.defaultLightingSetting = Preset(root, "Default", Color.white, 1f);
                world.defaultLightSettingsPrefab = root.AddComponent<SceneLightingSetup>();
                manager = BootAssets.Child(root, "GlobalEnvironmentalLightingManager").AddComponent<GlobalEnvironmentalLightingManager>();
                manager.liveGameAsset = Preset(root, "Live", Color.black, 0f);
                keyLight = manager.liveGameAsset.keyLight;
                world.environmentalLightingManager = manager;
                SceneManager.MoveGameObjectToScene(root, scene);
                root.SetActive(true);
            }

            public void Dispose()
            {
                SceneManager.sceneLoaded -= m_Listener;
            }
        }

        /// <summary>A lighting preset: an EnvironmentalLightingAsset with its key light.</summary>
        static EnvironmentalLightingAsset Preset(GameObject parent, string name, Color colour, float intensity)
        {
            GameObject go = BootAssets.Child(parent, name);
            EnvironmentalLightingAsset asset = go.AddComponent<EnvironmentalLightingAsset>();
            GameObject lightObject = BootAssets.Child(go, "KeyLight");
            asset.keyLight = lightObject.AddComponent<Light>();
            lightObject.AddComponent<HDAdditionalLightData>();
            asset.keyLight.color = colour;
            asset.keyLight.intensity = intensity;
            return asset;
        }

        static EnvironmentalLightingTrigger Trigger(EnvironmentalLightingAsset preset, bool useBlendPeriod, float blendPeriod)
        {
            GameObject go = new GameObject("LightingTrigger");
            go.SetActive(false);
            EnvironmentalLightingTrigger trigger = go.AddComponent<EnvironmentalLightingTrigger>();
            trigger.settings = preset;
            trigger.useBlendPeriod = useBlendPeriod;
            trigger.blendPeriod = blendPeriod;
            trigger.easeType = EaseTypes.Linear;
            go.SetActive(true);
            return trigger;
        }

        static void AssertColour(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 4);
            Assert.Equal(expected.g, actual.g, 4);
            Assert.Equal(expected.b, actual.b, 4);
        }

        static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        [Fact]
        public void LightingTriggerBlendsTheKeyLightToItsPresetOverTheBlendPeriod()
        {
            using (LitLevel level = new LitLevel())
            using (BootedGame game = new BootedGame())
            {
                Assert.Equal(Color.white, level.keyLight.color);
                Assert.Equal(1f, level.keyLight.intensity);

                EnvironmentalLightingAsset dusk = Preset(new GameObject("Presets"), "Dusk", new Color(1f, 0.4f, 0.2f), 3f);
                Trigger(dusk, true, 1f);
                game.Frames(30);
                Assert.InRange(level.keyLight.intensity, 1.5f, 2.5f);
                Assert.InRange(level.keyLight.color.g, 0.55f, 0.85f);

                game.Frames(40);
                Assert.Equal(3f, level.keyLight.intensity, 4);
                AssertColour(new Color(1f, 0.4f, 0.2f), level.keyLight.color);
            }
        }

        [Fact]
        public void TriggerWithoutBlendPeriodAppliesThePresetAtOnce()
        {
            using (LitLevel level = new LitLevel())
            using (BootedGame game = new BootedGame())
            {
                EnvironmentalLightingAsset night = Preset(new GameObject("Presets"), "Night", new Color(0.1f, 0.1f, 0.4f), 0.2f);
                Trigger(night, false, 5f);
                game.Frames(2);
                Assert.Equal(0.2f, level.keyLight.intensity, 4);
                AssertColour(new Color(0.1f, 0.1f, 0.4f), level.keyLight.color);
            }
        }

        [Fact]
        public void DisabledLightingIgnoresLaterPresets()
        {
            using (LitLevel level = new LitLevel())
            using (BootedGame game = new BootedGame())
            {
                level.manager.DisableLighting();
                Assert.False(level.manager.liveGameAsset.gameObject.activeSelf);

                EnvironmentalLightingAsset night = Preset(new GameObject("Presets"), "Night", new Color(0.1f, 0.1f, 0.4f), 0.2f);
                Trigger(night, false, 0f);
                game.Frames(3);
                Assert.Equal(1f, level.keyLight.intensity);
                Assert.Equal(Color.white, level.keyLight.color);
            }
        }

        /// <summary>The level's scene lighting setup needs the scene saved only while the scene's ambient mode differs
        /// from the one it stores.</summary>
        [Fact]
        public void SceneLightingSetupNeedsSavingOnlyWhenTheAmbientModeDiffers()
        {
            using (LitLevel level = new LitLevel())
            using (BootedGame game = new BootedGame())
            {
                SceneLightingSetup setup = UnityEngine.Object.FindObjectOfType<WorldEnvironmentSystem>().defaultLightSettingsPrefab;
                setup.SetFromCurrentSceneLightSettings();
                Assert.False(setup.WillSceneNeedSaving());

                setup.ambientMode = setup.ambientMode == AmbientMode.Flat ? AmbientMode.Skybox : AmbientMode.Flat;
                Assert.True(setup.WillSceneNeedSaving());
            }
        }

        [Theory]
        [InlineData(false, 0.5f)]
        [InlineData(true, 2f)]
        public void FlickeringLightScalesItsDimmerByTheCurveUnlessABounceLightIsMissing(bool missingBounceLight, float expectedDimmer)
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject lamp = new GameObject("Lamp");
                lamp.SetActive(false);
                lamp.AddComponent<Light>();
                HDAdditionalLightData data = lamp.AddComponent<HDAdditionalLightData>();
                data.lightDimmer = 2f;
                Light_Flicker flicker = lamp.AddComponent<Light_Flicker>();
                flicker.lightFlicker = AnimationCurve.Linear(0f, 0.25f, 1f, 0.25f);
                if (missingBounceLight)
                {
                    flicker.bounceLights = new Light[1];
                }
                lamp.SetActive(true);

                game.Frames(3);

                Assert.Equal(!missingBounceLight, flicker.enabled);
                Assert.Equal(expectedDimmer, data.lightDimmer);
            }
        }

        [Fact]
        public void WindZoneBlowsTheNamedWindManagerWhileThePlayerIsInsideAndCalmsItOnExit()
        {
            using (BootedGame game = new BootedGame())
            {
                NamedReference windName = ScriptableObject.CreateInstance<NamedReference>();
                GameObject windObject = new GameObject("Wind");
                windObject.SetActive(false);
                brivatia.WindManager wind = windObject.AddComponent<brivatia.WindManager>();
                SetField(wind, "sCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
                SetField(wind, "depthCancelCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f));
                windObject.AddComponent<NamedReferenceInstance>().namedReference = windName;
                windObject.SetActive(true);

                GameObject zoneObject = new GameObject("WindZone");
                zoneObject.SetActive(false);
                zoneObject.AddComponent<ShapeCollection>();
                ZoneBase zone = zoneObject.AddComponent<ZoneBase>();
                zoneObject.AddComponent<ShapeSphere>();
                zoneObject.transform.position = new Vector3(0f, 0f, 30f);
                zoneObject.transform.localScale = new Vector3(4f, 4f, 4f);
                WindTriggerZone trigger = zoneObject.AddComponent<WindTriggerZone>();
                SetField(trigger, "triggerZone", zone);
                SetField(trigger, "windManagerRef", windName);
                SetField(trigger, "windDirection", Vector3.left);
                SetField(trigger, "windForce", 3f);
                SetField(trigger, "changeDuration", 0.5f);
                SetField(trigger, "stopWhenExit", true);
                zoneObject.SetActive(true);
                game.Frames(3);
                Assert.Equal(0f, wind.currentForce);

                game.Player.transform.position = new Vector3(0f, 1f, 30f);
                game.Frames(45);
                Assert.Equal(3f, wind.currentForce, 3);
                Assert.Equal(-1f, wind.currentDirection.x, 3);

                game.Player.transform.position = new Vector3(0f, 1f, 0f);
                game.Frames(45);
                Assert.Equal(0f, wind.currentForce, 3);
            }
        }

        [Fact]
        public void GlobalWindManagerWritesItsSettingsAndFacingToTheWindShaderGlobals()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("GlobalWind");
                global::WindManager wind = go.AddComponent<global::WindManager>();
                wind.windSpeedValue = 0.6f;
                wind.GlobalWindScale = 2f;
                wind.HighFrequencyWeight = 0.5f;
                wind.WindFrequency = 0.05f;
                go.transform.rotation = Quaternion.LookRotation(Vector3.right);
                game.Frames(3);

                Assert.Equal(new Vector4(0.6f, 2f, 0f, 0f), Shader.GetGlobalVector("WindProperties"));
                Assert.Equal(new Vector4(0.5f, 1f, 1f, 0.05f), Shader.GetGlobalVector("WindFrequencyProperties"));
                Vector4 direction = Shader.GetGlobalVector("WindDirection");
                Assert.Equal(1f, direction.x, 4);
                Assert.Equal(0f, direction.z, 4);
            }
        }

        [Fact]
        public void BakedGIManagerPublishesOnlyEnabledVolumesInViewOfTheMainCamera()
        {
            using (BootedGame game = new BootedGame())
            {
                game.Frames(1);
                Transform camera = Camera.main.transform;
                new GameObject("BakedGI").AddComponent<BakedGIShapeVolumeManager>();
                BakedGIShapeVolume ahead = Volume("Ahead", camera.position + camera.forward * 10f);
                Volume("Behind", camera.position - camera.forward * 10f);
                BakedGIShapeVolume off = Volume("Off", camera.position + camera.forward * 12f);
                off.enabled = false;

                game.Frames(2);

                Assert.Equal(new List<ShapeVolume> { ahead }, BakedGIShapeVolumeManager.visibleGIVolumes);
            }
        }

        static BakedGIShapeVolume Volume(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.position = position;
            return go.AddComponent<BakedGIShapeVolume>();
        }
    }
}
