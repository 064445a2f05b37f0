// Blue-charge targets, scene objects that react to the player's blue charge near them or through the conduction zone.
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class BlueChargeTargetTests
    {
        [Fact]
        public void BlueChargeNearTheTargetLightsItThenOpensTheGateOnceCharged()
        {
            using (var game = new BootedGame())
            {
                ProtoPowers.Place(game);
                Gate gate = Gate.Place(new Vector3(0f, 1f, 1.5f));

                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(10);
                Assert.True(gate.glow.activeSelf);
                Assert.False(gate.opened.activeSelf);
                Assert.True(gate.wall.activeSelf);

                game.Frames(60);
                Assert.True(gate.opened.activeSelf);
                Assert.False(gate.wall.activeSelf);
                Assert.False(gate.target.enabled);
            }
        }

        [Fact]
        public void LettingGoBeforeTheChargeTimeUndoesTheChargingLook()
        {
            using (var game = new BootedGame())
            {
                ProtoPowers.Place(game);
                Gate gate = Gate.Place(new Vector3(0f, 1f, 1.5f));
                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(10);
                Assert.True(gate.glow.activeSelf);

                Input.SetKey(KeyCode.LeftAlt, false);
                game.Frames(20);
                Assert.False(gate.glow.activeSelf);
                Assert.False(gate.opened.activeSelf);
                Assert.True(gate.target.enabled);
            }
        }

        /// <summary>The charge reaches a target from the player within maxDistance of its zone, or through a conduction
        /// zone within maxDistance of it; otherwise not.</summary>
        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, false, true)]
        [InlineData(false, true, true)]
        public void TheChargeReachesATargetNearThePlayerOrTheConductionZone(bool playerNear, bool conductionNear, bool charged)
        {
            using (var game = new BootedGame())
            {
                ProtoPowers powers = ProtoPowers.Place(game);
                Vector3 target = new Vector3(0f, 1f, 6f);
                if (playerNear)
                {
                    game.Player.transform.position = target + new Vector3(0f, 0f, -1.4f);
                }
                if (conductionNear)
                {
                    powers.conduction.transform.position = target + new Vector3(0f, 0f, 1.5f);
                }
                Gate gate = Gate.Place(target);

                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(10);
                Assert.Equal(charged, gate.glow.activeSelf);
            }
        }

        /// <summary>The player charges one target at a time: the first in range holds the slot, the other stays idle.</summary>
        [Fact]
        public void OnlyTheTargetHoldingTheSlotTakesThePlayersCharge()
        {
            using (var game = new BootedGame())
            {
                ProtoPowers.Place(game);
                Gate first = Gate.Place(new Vector3(0f, 1f, 1.5f));
                Gate second = Gate.Place(new Vector3(0f, 1f, -1.5f));

                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(10);

                Assert.True(first.glow.activeSelf ^ second.glow.activeSelf);
                Assert.Same(first.glow.activeSelf ? first.target : second.target, ProtoChargePower.currentBlueChargeTarget);
            }
        }

        /// <summary>A gate that charges open: a ChargeTargetEnableObjects whose zone is a 1 m sphere, showing a glow
        /// while charged and, after a second of charge, the open gate in place of the wall.</summary>
        sealed class Gate
        {
            public ChargeTargetEnableObjects target;
            public GameObject glow;
            public GameObject opened;
            public GameObject wall;

            public static Gate Place(Vector3 position)
            {
                Gate g = new Gate();
                ZoneBase zone = LevelContent.Zone("Gate zone", position, 1f);
                GameObject go = LevelContent.NewObject("Gate", position);
                g.glow = LevelContent.Child(go, "Glow", Vector3.zero);
                g.glow.SetActive(false);
                g.opened = LevelContent.Child(go, "Open gate", Vector3.zero);
                g.opened.SetActive(false);
                g.wall = LevelContent.Child(go, "Wall", Vector3.zero);
                g.target = go.AddComponent<ChargeTargetEnableObjects>();
                g.target.zone = zone;
                Designer.Set(g.target, "timeToCharge", 1f);
                Designer.Set(g.target, "enableWhileCharging", new[] { g.glow });
                Designer.Set(g.target, "disableWhileCharging", new GameObject[0]);
                Designer.Set(g.target, "enabledOnceCharged", new[] { g.opened });
                Designer.Set(g.target, "disableOnceCharged", new[] { g.wall });
                go.SetActive(true);
                return g;
            }
        }
    }

    /// <summary>The charge powers of the blue and red charge targets (ProtoChargePower): both unlocked, their effects
    /// following the player's hand (a named reference), their conduction zone placed away from everything. Runs until
    /// a charge left from before has died down.</summary>
    internal sealed class ProtoPowers
    {
        public ProtoChargePower power;
        public ZoneBase conduction;

        public static ProtoPowers Place(BootedGame game)
        {
            ProtoPowers p = new ProtoPowers();
            NamedReference hand = ScriptableObject.CreateInstance<NamedReference>();
            hand.name = "JohnHand";
            GameObject handBone = LevelContent.Child(game.Player.gameObject, "Hand", new Vector3(0.3f, 0.2f, 0f));
            handBone.AddComponent<NamedReferenceInstance>().namedReference = hand;

            p.conduction = LevelContent.Zone("Conduction zone", new Vector3(50f, 0f, 50f), 1f);
            GameObject go = LevelContent.NewObject("ProtoChargePower", Vector3.zero);
            p.power = go.AddComponent<ProtoChargePower>();
            Designer.Set(p.power, "namedRef", hand);
            Designer.Set(p.power, "blueFXTransform", LevelContent.Child(go, "BlueFX", Vector3.zero).transform);
            Designer.Set(p.power, "blueChargeLight", LevelContent.Child(go, "BlueLight", Vector3.zero).AddComponent<Light>());
            Designer.Set(p.power, "redFXTransform", LevelContent.Child(go, "RedFX", Vector3.zero).transform);
            Designer.Set(p.power, "redChargeLight", LevelContent.Child(go, "RedLight", Vector3.zero).AddComponent<Light>());
            Designer.Set(p.power, "_conductionZone", p.conduction);
            Designer.Set(p.power, "_UnlockedRedOnStart", true);
            go.SetActive(true);
            game.Frames(30);
            Assert.Equal(0f, ProtoChargePower.currentBlueChargePower);
            Assert.Equal(0f, ProtoChargePower.currentRedChargePower);
            return p;
        }
    }
}
