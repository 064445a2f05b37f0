// Light receivers, beams and line of sight: a searchlight that spots the player, beams that switch objects.
using Brivatia;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one after another, never in parallel; these tests share
    /// static game state such as AppManagerSomerville.singleton.
    /// </summary>
    [Collection("Player loop")]
    public class LightReceiverTests
    {
        /// <summary>
        /// The frame counts bracket the killer's two steps. At 20 frames the player still has
        /// input. At 40 the input is gone but the player lives. By 65 the player is dead.
        /// </summary>
        [Fact]
        public void ASearchlightWithAClearViewTakesThePlayersInputThenKillsThem()
        {
            using (var game = new BootedGame())
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                status.SetActionAllowed(PlayerStatus.ePlayerAction.PlayerInput, true);
                // The aim point is one unit above the player's feet, so the cone's axis passes
                // through the body rather than the ground.
                Searchlight(new Vector3(0f, 6f, -4f), game.Player.WorldPosition + Vector3.up);

                game.Frames(20);
                Assert.Contains(PlayerStatus.ePlayerAction.PlayerInput, status.allowedActions);
                game.Frames(20);
                Assert.DoesNotContain(PlayerStatus.ePlayerAction.PlayerInput, status.allowedActions);
                Assert.False(status.HasMainPlayerDied());
                game.Frames(25);
                Assert.True(status.HasMainPlayerDied());
            }
        }

        /// <summary>The player is spotted only inside the cone's angle and distance.</summary>
        [Theory]
        [InlineData(0f, 10f, true)]
        [InlineData(40f, 10f, false)]
        [InlineData(0f, 5f, false)]
        public void TheSearchlightSpotsOnlyInsideItsCone(float aimOffAngle, float beamDistance, bool spotted)
        {
            using (var game = new BootedGame())
            {
                PlayerStatus status = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus;
                Vector3 at = game.Player.WorldPosition + Vector3.up;
                Vector3 from = new Vector3(0f, 6f, -4f);
                // The line from light to player is turned by aimOffAngle about world up, then put
                // back at the light. At 0 it aims straight at the player; at 40 the player falls
                // outside the 30 degree cone.
                Vector3 aim = from + Quaternion.AngleAxis(aimOffAngle, Vector3.up) * (at - from);
                LOSDetectorKiller killer = Searchlight(from, aim);
                // This is set after Searchlight has activated the object, so the detector has to
                // read the distance after it has woken. The 5 m case relies on the player lying
                // beyond 5 m and within 10 m of the light.
                killer.lOSDetector.beam.beamDistance = beamDistance;

                // 70 frames is longer than the 65 that killed in the first test, so a live player
                // here means unseen, not merely not yet killed.
                game.Frames(70);
                Assert.Equal(spotted, status.HasMainPlayerDied());
            }
        }

        [Fact]
        public void ObjectsInTheBeamAreSwitchedOnAndOffWithIt()
        {
            using (var game = new BootedGame())
            {
                // The beam hangs 5 m above the switch and points straight down, so the switch sits
                // on the cone's axis.
                BeamMeshGenerator beam = Beam(new Vector3(20f, 5f, 0f), Vector3.down);
                GameObject lit = LevelContent.NewObject("Beam switch", new Vector3(20f, 0f, 0f));
                GameObject bridge = LevelContent.Child(lit, "Light bridge", Vector3.zero);
                BeamGameObjectToggler toggler = lit.AddComponent<BeamGameObjectToggler>();
                toggler.beamGenerator = beam;
                toggler.beamEffectThreshold = 0.5f;
                toggler.gameObjects = new System.Collections.Generic.List<GameObject> { bridge };
                // The object is activated only after the toggler's fields are filled, so they are
                // in place when it wakes.
                lit.SetActive(true);
                game.Frames(2);
                Assert.True(bridge.activeSelf);

                // Turned to face +x, the cone points sideways and no longer holds the switch below
                // it.
                beam.transform.rotation = Quaternion.LookRotation(Vector3.right);
                game.Frames(2);
                Assert.False(bridge.activeSelf);
            }
        }

        /// <summary>A beam whose generator is switched off (its object still active) holds nothing.</summary>
        [Fact]
        public void ABeamSwitchedOffHoldsNothing()
        {
            using (var game = new BootedGame())
            {
                BeamMeshGenerator beam = Beam(new Vector3(20f, 5f, 0f), Vector3.down);
                Vector3 lit = new Vector3(20f, 1f, 0f);
                game.Frames(2);
                Assert.True(beam.IsInside(lit));

                // Only the component is disabled; the GameObject stays active, so this tests the
                // generator's own enabled state.
                beam.enabled = false;
                game.Frames(1);
                Assert.False(beam.IsInside(lit));
            }
        }

        [Fact]
        public void TheZoneLampRelaysThePlayersBlueAndTheLitReceiverMelts()
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, true, false, false);
                ZoneBase zone = LevelContent.Zone("Lamp zone", Vector3.zero, 2f);
                ChargeLight lamp = ZoneLamp(zone, new Vector3(0f, 1f, 2f));
                // The pillar shares the lamp's position, well inside the lamp's 4 m range.
                LightReceiver pillar = Pillar(new Vector3(0f, 1f, 2f), out Light glow);
                game.Frames(10);
                // Fully solid before the lamp takes any power.
                Assert.Equal(1f, pillar.solidity);

                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(40);
                Assert.Equal(EntityComponentChargePower.Power.Blue, lamp.currentCharge);
                Assert.InRange(pillar.solidity, 0.01f, 0.8f);
                // The glow's intensity follows solidity to three decimals, through the
                // LightDataReceiver.
                Assert.Equal(pillar.solidity, glow.intensity, 3);

                game.Frames(60);
                Assert.Equal(0f, pillar.solidity);
                Assert.Equal(0f, glow.range);
            }
        }

        /// <summary>A lamp that takes on the player's power while the player is inside its zone (ChargeLight, Zone
        /// style): a 4 m point light.</summary>
        internal static ChargeLight ZoneLamp(ZoneBase zone, Vector3 position)
        {
            GameObject go = LevelContent.NewObject("Zone lamp", position);
            Light light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.range = 4f;
            light.intensity = 3f;
            // HDRP keeps its per-light data in this component, so it is added beside every Light
            // in these tests.
            go.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
            ChargeLight lamp = go.AddComponent<ChargeLight>();
            lamp.chargeLight = light;
            lamp.chargeStyle = ChargeLight.eChargeStyle.Zone;
            lamp.zone = zone;
            go.SetActive(true);
            return lamp;
        }

        /// <summary>A solid pillar around the lamp (a 1 m box collider) whose solidity drives its own glow light.</summary>
        static LightReceiver Pillar(Vector3 position, out Light glow)
        {
            GameObject go = LevelContent.NewObject("Sediment pillar", position);
            BoxCollider box = go.AddComponent<BoxCollider>();
            GameObject glowGo = LevelContent.Child(go, "Glow", Vector3.zero);
            glow = glowGo.AddComponent<Light>();
            LightDataReceiver data = glowGo.AddComponent<LightDataReceiver>();
            // Fields are set by name as strings, so renaming them in LightDataReceiver or
            // LightReceiver breaks these calls only when the test runs.
            Designer.Set(data, "light", glow);
            Designer.Set(data, "colour", new Gradient());
            LightReceiver receiver = go.AddComponent<LightReceiver>();
            Designer.Set(receiver, "lightReceptionColliders", new Collider[] { box });
            receiver.receivers.Add(data);
            go.SetActive(true);
            return receiver;
        }

        /// <summary>A searchlight (LOSDetector with a 30 degree, 10 m cone) aimed at a point, whose killer takes the
        /// player's input after half a second in the light and kills after one.</summary>
        static LOSDetectorKiller Searchlight(Vector3 position, Vector3 aimAt)
        {
            GameObject go = LevelContent.NewObject("Searchlight", position);
            go.transform.rotation = Quaternion.LookRotation(aimAt - position);
            LOSDetector detector = go.AddComponent<LOSDetector>();
            detector.beam = LevelContent.Child(go, "Cone", Vector3.zero).AddComponent<ShapeCone>();
            detector.beam.beamAngle = 30f;
            detector.beam.beamDistance = 10f;
            LOSDetectorKiller killer = go.AddComponent<LOSDetectorKiller>();
            killer.lOSDetector = detector;
            killer.triggerAPCDeathAnim = false;
            go.SetActive(true);
            return killer;
        }

        /// <summary>A beam of light (30 degrees) with its mesh, pointing along direction.</summary>
        static BeamMeshGenerator Beam(Vector3 position, Vector3 direction)
        {
            GameObject go = LevelContent.NewObject("Beam", position);
            go.transform.rotation = Quaternion.LookRotation(direction);
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            BeamMeshGenerator beam = go.AddComponent<BeamMeshGenerator>();
            beam.angle = 30f;
            go.SetActive(true);
            return beam;
        }
    }
}
