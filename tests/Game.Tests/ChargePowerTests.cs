// Charge powers, the player's blue, red and purple light cast from the held charge buttons.
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class ChargePowerTests
    {
        [Fact]
        public void HoldingTheBlueChargeButtonCastsBlueLightThatDiesOnRelease()
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, true, false, false);

                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(60);
                Assert.Equal(EntityComponentChargePower.Power.Blue, john.power.currentPower);
                Assert.Equal(EntityComponentChargePower.State.BlueCharge, john.power.CurrentState);
                Assert.Equal(1f, john.power.currentIntensity);
                Assert.Equal(new Color(0f, 0.345f, 0.75f, 1f), john.light.color);
                Assert.Equal(5f, john.light.intensity);
                Assert.Equal(10f, john.light.range);

                Input.SetKey(KeyCode.LeftAlt, false);
                game.Frames(30);
                Assert.Equal(EntityComponentChargePower.Power.None, john.power.currentPower);
                Assert.Equal(0f, john.light.intensity);
                Assert.Equal(0f, john.light.range);
            }
        }

        /// <summary>Both buttons make purple only once purple is unlocked; a power not unlocked does nothing.</summary>
        [Theory]
        [InlineData(true, true, true, true, true, EntityComponentChargePower.Power.Purple)]
        [InlineData(true, true, false, true, true, EntityComponentChargePower.Power.Blue)]
        [InlineData(false, true, false, true, false, EntityComponentChargePower.Power.None)]
        public void TheUnlockedPowersAndHeldButtonsPickThePower(bool blue, bool red, bool purple, bool holdBlue, bool holdRed, EntityComponentChargePower.Power expected)
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, blue, red, purple);
                Input.SetKey(KeyCode.LeftAlt, holdBlue);
                Input.SetKey(KeyCode.LeftShift, holdRed);
                game.Frames(20);

                Assert.Equal(expected, john.power.currentPower);
            }
        }

        /// <summary>Red builds up while held; only a release after a full charge (burstChargeTime, 1.5 s) bursts red,
        /// and the burst ends by itself after burst_Duration.</summary>
        [Theory]
        [InlineData(60, false)]
        [InlineData(100, true)]
        public void ReleasingRedBurstsOnlyAfterAFullCharge(int heldFrames, bool bursts)
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, true, true, false);
                Input.SetKey(KeyCode.LeftShift, true);
                game.Frames(heldFrames);
                Assert.Equal(bursts ? EntityComponentChargePower.State.RedFullyCharged : EntityComponentChargePower.State.RedChargePoweringUp, john.power.CurrentState);

                Input.SetKey(KeyCode.LeftShift, false);
                game.Frames(2);
                Assert.Equal(bursts ? EntityComponentChargePower.Power.Red : EntityComponentChargePower.Power.None, john.power.currentPower);
                Assert.Equal(bursts, john.light.intensity > 0f);

                game.Frames(30);
                Assert.Equal(EntityComponentChargePower.Power.None, john.power.currentPower);
            }
        }

        [Fact]
        public void NoPowerWhileSomeSystemHoldsThePlayersInput()
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, true, true, true);
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.externalSystemsRestricting_PlayerInput = 1;
                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(20);

                Assert.Equal(EntityComponentChargePower.Power.None, john.power.currentPower);
                Assert.Equal(0f, john.light.intensity);
            }
        }

        /// <summary>With a limited charge, an emptied gauge cuts the power while the button is still held.</summary>
        [Fact]
        public void AnEmptiedGaugeCutsThePowerWhileHeld()
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, true, false, false);
                john.power.maxChargeDuration = 0.5f;
                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(15);
                Assert.Equal(EntityComponentChargePower.Power.Blue, john.power.currentPower);

                game.Frames(30);
                Assert.Equal(EntityComponentChargePower.Power.None, john.power.currentPower);
            }
        }

        /// <summary>A zone lamp shows the player's power only while the player is inside its zone, and only once the
        /// power has held for the lamp's delay.</summary>
        [Theory]
        [InlineData(true, 0f, EntityComponentChargePower.Power.Blue)]
        [InlineData(false, 0f, EntityComponentChargePower.Power.None)]
        [InlineData(true, 1f, EntityComponentChargePower.Power.None)]
        public void AZoneLampTakesThePlayersPowerInItsZoneAfterItsDelay(bool playerInZone, float delay, EntityComponentChargePower.Power shown)
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, true, false, false);
                ZoneBase zone = LevelContent.Zone("Lamp zone", playerInZone ? Vector3.zero : new Vector3(0f, 0f, 10f), 2f);
                ChargeLight lamp = LightReceiverTests.ZoneLamp(zone, new Vector3(0f, 1f, 2f));
                lamp.optionalDelayBeforeCharging = delay;
                game.Frames(5);

                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(30);
                Assert.Equal(EntityComponentChargePower.Power.Blue, john.power.currentPower);
                Assert.Equal(shown, lamp.currentCharge);
            }
        }
    }

    /// <summary>The start's player, with its charge power and the light that casts, owning the chosen powers: a
    /// SetPlayerInventory placed in the level gives the player the item manager's power items once the game is ready.</summary>
    internal sealed class ChargePlayer
    {
        public EntityComponentChargePower power;
        public Light light;

        public static ChargePlayer Owning(BootedGame game, bool blue, bool red, bool purple)
        {
            ChargePlayer p = new ChargePlayer();
            p.power = game.Player.GetEntityComponent<EntityComponentChargePower>();
            p.light = p.power.chargeLight;

            GameItemManager items = AppManagerSomerville.singleton.gameItemManager;
            List<GameItemDefinition> powers = new List<GameItemDefinition>();
            if (blue) powers.Add(items.primaryPowerItem);
            if (red) powers.Add(items.secondaryPowerItem);
            if (purple) powers.Add(items.comboPowerItem);
            GameObject go = LevelContent.NewObject("SetPlayerInventory", Vector3.zero);
            Designer.Set(go.AddComponent<SetPlayerInventory>(), "toGive", powers.ToArray());
            go.SetActive(true);
            game.Frames(1);
            return p;
        }
    }

    /// <summary>Sets a field the inspector shows (a [SerializeField] that the class keeps private).</summary>
    internal static class Designer
    {
        public static void Set(object target, string field, object value)
        {
            System.Type type = target.GetType();
            while (type != null)
            {
                System.Reflection.FieldInfo info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                if (info != null)
                {
                    info.SetValue(target, value);
                    return;
                }
                type = type.BaseType;
            }
            throw new System.MissingFieldException(target.GetType().Name, field);
        }
    }

    /// <summary>Level content for the charge, light-receiver, sediment and fluid tests, made in the loaded level scene as its scene file would hold it.</summary>
    internal static class LevelContent
    {
        /// <summary>An inactive object in the level scene: add its components, set their fields, then activate it.</summary>
        public static GameObject NewObject(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            SceneManager.MoveGameObjectToScene(go, SceneManager.GetSceneByName(Host.BootAssets.LevelSceneName));
            return go;
        }

        /// <summary>A zone of one sphere (its radius the sphere's scale), as the level's zones are made of shape primitives.</summary>
        public static ZoneBase Zone(string name, Vector3 position, float radius)
        {
            GameObject go = NewObject(name, position);
            go.AddComponent<ShapeCollection>();
            ZoneBase zone = go.AddComponent<ZoneBase>();
            GameObject sphere = Child(go, "ShapeSphere", Vector3.zero);
            sphere.transform.localScale = Vector3.one * radius;
            sphere.AddComponent<ShapeSphere>();
            go.SetActive(true);
            return zone;
        }

        /// <summary>A child object of parent.</summary>
        public static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }
    }
}
