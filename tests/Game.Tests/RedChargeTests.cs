// Red-charge resonance on targets the player stands by, and power spreading through electrical conduits.
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class RedChargeTests
    {
        [Fact]
        public void RedChargeHeldAtTheTargetFrequencyShakesTheVentPipeLoose()
        {
            using (var game = new BootedGame())
            {
                ProtoPowers.Place(game);
                Rigidbody pipe = VentPipe(0.75f);

                Input.SetKey(KeyCode.LeftShift, true);
                game.Frames(90);
                Assert.True(pipe.isKinematic);

                game.Frames(60);
                Assert.False(pipe.isKinematic);
            }
        }

        /// <summary>Only a charge at the target's frequency (snapped to the power's increments) builds resonance, and
        /// only while the player is inside the target's zone.</summary>
        [Theory]
        [InlineData(0.75f, true, true)]
        [InlineData(0.25f, true, false)]
        [InlineData(0.75f, false, false)]
        public void ResonanceNeedsTheFrequencyAndThePlayerInTheZone(float frequency, bool playerInZone, bool resonates)
        {
            using (var game = new BootedGame())
            {
                ProtoPowers.Place(game);
                if (!playerInZone)
                {
                    game.Player.transform.position = new Vector3(0f, 1f, -5f);
                }
                Rigidbody pipe = VentPipe(frequency);

                Input.SetKey(KeyCode.LeftShift, true);
                game.Frames(150);
                Assert.Equal(resonates, !pipe.isKinematic);
            }
        }

        /// <summary>A fall-off pipe in the red wave's chain drops once the wave passes its threshold, cutting the wave
        /// there, and the wave goes on.</summary>
        [Fact]
        public void AWeakPipeInTheRedWaveFallsOffAndCutsTheWave()
        {
            using (var game = new BootedGame())
            using (var errors = new LoggedExceptions())
            {
                GameObject waveGo = LevelContent.NewObject("Red wave", Vector3.zero);
                waveGo.AddComponent<RedChargeWaveVisualizer>();
                waveGo.SetActive(true);
                ZoneBase zone = LevelContent.Zone("Pipe zone", new Vector3(0f, 1f, 0.5f), 1f);
                GameObject go = LevelContent.NewObject("Weak pipe", new Vector3(0f, 2.5f, 1f));
                Rigidbody body = go.AddComponent<Rigidbody>();
                body.isKinematic = true;
                go.AddComponent<BoxCollider>();
                go.AddComponent<MeshRenderer>();
                RedChargeTargetWeakPipeSegment pipe = go.AddComponent<RedChargeTargetWeakPipeSegment>();
                Designer.Set(pipe, "zone", zone);
                Designer.Set(pipe, "amplitudeThreshold", 0.1f);
                go.SetActive(true);

                Input.SetKey(KeyCode.LeftShift, true);
                game.Frames(30);
                Assert.False(body.isKinematic);
                errors.AssertNone();
            }
        }

        [Fact]
        public void MainsPowerSwitchedOnSpreadsThroughTheLinkedConduits()
        {
            using (var game = new BootedGame())
            {
                Network net = Network.Place(ElectricalConduit.ActivationStyle.DisabledByDefault, false);
                game.Frames(2);
                Assert.False(net.lamp.activeSelf);

                net.switchTransmitter.OnTransmit(1f);
                game.Frames(2);
                Assert.True(net.farEnd.isConnectedToLivePowerSource);
                Assert.True(net.lamp.activeSelf);
                Assert.False(net.darkSign.activeSelf);

                net.switchTransmitter.OnTransmit(0f);
                game.Frames(2);
                Assert.False(net.lamp.activeSelf);
                Assert.True(net.darkSign.activeSelf);
            }
        }

        /// <summary>How the source's receiver reads the switch: DisabledByDefault is on only at exactly 1,
        /// IgnoreMiddleValues keeps its state through middle values, and a conduit that stays on forever ignores the
        /// switch once on.</summary>
        [Theory]
        [InlineData(ElectricalConduit.ActivationStyle.DisabledByDefault, false, 0.5f, false)]
        [InlineData(ElectricalConduit.ActivationStyle.IgnoreMiddleValues, false, 0.5f, true)]
        [InlineData(ElectricalConduit.ActivationStyle.IgnoreMiddleValues, false, 0f, false)]
        [InlineData(ElectricalConduit.ActivationStyle.DisabledByDefault, true, 0f, true)]
        public void TheSwitchValueAfterOnDecidesThePower(ElectricalConduit.ActivationStyle style, bool stayOnForever, float next, bool powered)
        {
            using (var game = new BootedGame())
            {
                Network net = Network.Place(style, stayOnForever);
                net.switchTransmitter.OnTransmit(1f);
                net.switchTransmitter.OnTransmit(next);
                game.Frames(2);

                Assert.Equal(powered, net.farEnd.isConnectedToLivePowerSource);
                Assert.Equal(powered, net.lamp.activeSelf);
            }
        }

        /// <summary>A lamp's conduit plugged into the live network is powered; unplugging cuts a temporary link (as a
        /// placed item makes) but leaves a permanent one.</summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void UnpluggingCutsOnlyATemporaryLink(bool permanent, bool poweredAfter)
        {
            using (var game = new BootedGame())
            {
                Network net = Network.Place(ElectricalConduit.ActivationStyle.DisabledByDefault, false);
                net.switchTransmitter.OnTransmit(1f);
                GameObject plugGo = LevelContent.NewObject("Lamp plug", new Vector3(13f, 0f, 0f));
                ElectricalConduit plug = plugGo.AddComponent<ElectricalConduit>();
                plugGo.SetActive(true);
                game.Frames(1);
                Assert.False(plug.isConnectedToLivePowerSource);

                plug.SetConnection(true, net.farEnd, permanent);
                Assert.True(plug.isConnectedToLivePowerSource);

                plug.SetConnection(false, net.farEnd);
                Assert.Equal(poweredAfter, plug.isConnectedToLivePowerSource);
                Assert.Equal(poweredAfter, net.farEnd.IsConnectedTo(plug));
            }
        }

        /// <summary>A charged conduit's blue charge reaches a lamp's conduit plugged into it by a temporary link (as a
        /// placed item makes), and is gone from it once unplugged.</summary>
        [Fact]
        public void UnpluggingTakesTheChargeAwayFromThePluggedConduit()
        {
            using (var game = new BootedGame())
            {
                GameObject chargerGo = LevelContent.NewObject("Charged item", new Vector3(13f, 0f, 0f));
                ElectricalConduit charger = chargerGo.AddComponent<ElectricalConduit>();
                GameObject plugGo = LevelContent.NewObject("Lamp plug", new Vector3(14f, 0f, 0f));
                ElectricalConduit plug = plugGo.AddComponent<ElectricalConduit>();
                chargerGo.SetActive(true);
                plugGo.SetActive(true);
                game.Frames(1);

                // As the item does while the player charges it blue.
                charger.isConnectedToChargeBlue = true;
                charger.SetConnection(true, plug);
                Assert.True(plug.isConnectedToChargeBlue);

                charger.SetConnection(false, plug);
                Assert.False(plug.isConnectedToChargeBlue);
            }
        }

        /// <summary>A vent pipe held up kinematic, which resonates loose (ChargeTargetVentPipe) from a 1 m zone around
        /// the player's spot.</summary>
        static Rigidbody VentPipe(float frequency)
        {
            ZoneBase zone = LevelContent.Zone("Vent pipe zone", new Vector3(0f, 1f, 0.5f), 1f);
            GameObject go = LevelContent.NewObject("Vent pipe", new Vector3(0f, 2.5f, 1f));
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.isKinematic = true;
            ChargeTargetVentPipe pipe = go.AddComponent<ChargeTargetVentPipe>();
            pipe.zone = zone;
            pipe.targetFrequency = frequency;
            pipe.timeToTrigger = 1f;
            Designer.Set(pipe, "rb", body);
            go.SetActive(true);
            return body;
        }

        /// <summary>A mains socket (a power source conduit switched through its receiver by a wall switch's transmitter),
        /// duplex-linked through a cable conduit to a far conduit whose enabler shows a lamp and hides a "no power" sign.</summary>
        sealed class Network
        {
            public SceneCommunicatorTransmitter switchTransmitter;
            public ElectricalConduit farEnd;
            public GameObject lamp;
            public GameObject darkSign;

            public static Network Place(ElectricalConduit.ActivationStyle style, bool stayOnForever)
            {
                Network n = new Network();
                GameObject socketGo = LevelContent.NewObject("Mains socket", new Vector3(8f, 0f, 0f));
                ElectricalConduit socket = socketGo.AddComponent<ElectricalConduit>();
                socket.isPowerSource = true;
                socket.activationStyle = style;
                socket.onceTurnedOnStayOnForever = stayOnForever;
                SceneCommunicatorReceiverElectricalConduit receiver = LevelContent.Child(socketGo, "Receiver", Vector3.zero).AddComponent<SceneCommunicatorReceiverElectricalConduit>();
                receiver.item = socket;
                socket.receiver = receiver;

                GameObject cableGo = LevelContent.NewObject("Cable", new Vector3(10f, 0f, 0f));
                ElectricalConduit cable = cableGo.AddComponent<ElectricalConduit>();
                GameObject farGo = LevelContent.NewObject("Far conduit", new Vector3(12f, 0f, 0f));
                n.farEnd = farGo.AddComponent<ElectricalConduit>();
                socket.duplexConnections = new System.Collections.Generic.List<ElectricalConduit> { cable };
                cable.duplexConnections = new System.Collections.Generic.List<ElectricalConduit> { socket, n.farEnd };
                n.farEnd.duplexConnections = new System.Collections.Generic.List<ElectricalConduit> { cable };

                ElectricalConduitEnabler enabler = farGo.AddComponent<ElectricalConduitEnabler>();
                n.lamp = LevelContent.Child(farGo, "Lamp", Vector3.zero);
                n.lamp.SetActive(false);
                n.darkSign = LevelContent.Child(farGo, "No power sign", Vector3.zero);
                enabler.itemToEnable = n.lamp;
                enabler.itemToDisable = n.darkSign;

                GameObject switchGo = LevelContent.NewObject("Wall switch", new Vector3(7f, 1f, 0f));
                n.switchTransmitter = switchGo.AddComponent<SceneCommunicatorTransmitter>();
                n.switchTransmitter.localReceivers = new SceneCommunicatorReceiver[] { receiver };

                socketGo.SetActive(true);
                cableGo.SetActive(true);
                farGo.SetActive(true);
                switchGo.SetActive(true);
                return n;
            }
        }
    }
}
