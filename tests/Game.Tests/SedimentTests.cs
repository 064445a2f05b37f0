// World sediment, chunks and puddles that the game's light casters freeze and melt, and the listeners of their events.
using Brivatia;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class SedimentTests
    {
        [Fact]
        public void FreezingLampLocksTheCrateStandingInThePuddle()
        {
            using (var game = new BootedGame())
            {
                SedimentPuddle puddle = Puddle(new Vector3(4f, 0f, 0f), 0.5f);
                Rigidbody crate = Crate(new Vector3(4f, 0.25f, 0f));
                // One frame lets the puddle and crate start before any light reaches them.
                game.Frames(1);

                Lamp(new Vector3(4f, 1f, 0f), EnvironmentalSedimentSystem.Action.Freeze);
                game.Frames(2);

                var freezer = crate.GetComponent<RigidbodySedimentPuddleFreezer>();
                Assert.Same(puddle, freezer.sedimentPuddleFrozenInto);
                // A crate frozen in place is kinematic and ignores collisions; the puddle's
                // collider, now on, takes its place.
                Assert.True(crate.isKinematic);
                Assert.False(crate.detectCollisions);
                Assert.True(puddle.collider.enabled);
                // The whole puddle forms one island, and it is frozen.
                Assert.True(Assert.Single(puddle.islandDescriptions).isFrozen);
            }
        }

        /// <summary>The player's own blue, relayed by a zone lamp (ChargeLight), freezes the puddle around the crate.</summary>
        [Fact]
        public void ThePlayersBlueThroughAZoneLampFreezesThePuddleAroundTheCrate()
        {
            using (var game = new BootedGame())
            {
                ChargePlayer john = ChargePlayer.Owning(game, true, false, false);
                ZoneBase zone = LevelContent.Zone("Lamp zone", Vector3.zero, 2f);
                LightReceiverTests.ZoneLamp(zone, new Vector3(0f, 1f, 3f));
                SedimentPuddle puddle = Puddle(new Vector3(0f, 0f, 3f), 0.5f);
                Rigidbody crate = Crate(new Vector3(0f, 0.25f, 3f));
                game.Frames(10);
                // Before any input the crate moves freely.
                Assert.False(crate.isKinematic);

                // Holding LeftAlt casts the player's light, which the zone lamp relays onto the
                // puddle.
                Input.SetKey(KeyCode.LeftAlt, true);
                game.Frames(10);

                Assert.Same(puddle, crate.GetComponent<RigidbodySedimentPuddleFreezer>().sedimentPuddleFrozenInto);
                Assert.True(crate.isKinematic);
                Assert.True(puddle.collider.enabled);
            }
        }

        /// <summary>The sediment audio manager hears the puddle near its listener (the start's, on the in-game camera): the
        /// liquid loop plays, and the lamp's freezing sounds the solidify one-shot on the puddle's audio object.</summary>
        [Fact]
        public void FreezingAPuddleNearTheListenerSoundsTheSolidifyOneShot()
        {
            // The liquid loop is a loop: in the sound-engine stand-in it plays on while the stand-in's duration lasts.
            AkSoundEngine.StandInEventDuration = 1000f;
            try
            {
                using (var game = new BootedGame())
                {
                    AudioListenerBase cameraListener = AppManagerSomerville.singleton.inGameCamera.GetComponent<AudioListenerBase>();
                    // 4 m to the side of the listener and 4 m forward keeps the puddle within its
                    // hearing.
                    Vector3 near = cameraListener.transform.position + new Vector3(-4f, 0f, 4f);
                    SedimentPuddle puddle = Puddle(near, 0.5f);
                    // Reflection reads the private _listenerAsset of the camera's listener, so the
                    // audio manager hears through the same listener. Renaming that field breaks
                    // this line.
                    AudioListenerAsset ears = (AudioListenerAsset)typeof(AudioListenerBase)
                        .GetField("_listenerAsset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(cameraListener);
                    GameObject audioGo = LevelContent.NewObject("SedimentAudioManager", Vector3.zero);
                    SedimentAudioManager audio = audioGo.AddComponent<SedimentAudioManager>();
                    audio.listener = ears;
                    audio.liquidStateLoopEvent = Wwise<AK.Wwise.Event>("Play_Sediment_Liquid_Loop");
                    audio.solidifyLiquidOneShotEvent = Wwise<AK.Wwise.Event>("Play_Sediment_Solidify");
                    audioGo.SetActive(true);
                    game.Frames(3);
                    // The puddle's sounds are posted on this child object, not on the puddle
                    // itself.
                    GameObject puddleAudio = puddle.transform.Find("Sediment puddle Audio Object").gameObject;
                    Assert.Contains(AkSoundEngine.PostedEvents, p => p.EventName == "Play_Sediment_Liquid_Loop" && p.GameObject == puddleAudio);
                    // Nothing solidifies before the lamp exists.
                    Assert.DoesNotContain(AkSoundEngine.PostedEvents, p => p.EventName == "Play_Sediment_Solidify");

                    Lamp(near + Vector3.up, EnvironmentalSedimentSystem.Action.Freeze);
                    game.Frames(3);
                    // The lamp casts every frame, yet over three frames the one-shot is posted
                    // only once.
                    Assert.Single(AkSoundEngine.PostedEvents, p => p.EventName == "Play_Sediment_Solidify" && p.GameObject == puddleAudio);
                }
            }
            finally
            {
                // Restored in finally, so later tests see events end at once again.
                AkSoundEngine.StandInEventDuration = 0f;
            }
        }

        [Fact]
        public void MeltingLightReleasesTheFrozenCrate()
        {
            using (var game = new BootedGame())
            {
                SedimentPuddle puddle = Puddle(new Vector3(4f, 0f, 0f), 0.5f);
                Rigidbody crate = Crate(new Vector3(4f, 0.25f, 0f));
                game.Frames(1);
                SedimentLightCaster lamp = Lamp(new Vector3(4f, 1f, 0f), EnvironmentalSedimentSystem.Action.Freeze);
                game.Frames(2);
                Assert.True(crate.isKinematic);

                lamp.action = EnvironmentalSedimentSystem.Action.Melt;
                game.Frames(2);

                Assert.False(crate.GetComponent<RigidbodySedimentPuddleFreezer>().isFrozenIntoSedimentPuddle);
                Assert.False(crate.isKinematic);
                Assert.True(crate.detectCollisions);
                // A melted puddle turns its collider off again.
                Assert.False(puddle.collider.enabled);
            }
        }

        /// <summary>Every action but Freeze melts a chunk; only Melt and Wash run the molten sediment into the puddle below.</summary>
        [Theory]
        [InlineData(EnvironmentalSedimentSystem.Action.Freeze, false, false)]
        [InlineData(EnvironmentalSedimentSystem.Action.MeltOnlyNo3rdPhase, true, false)]
        [InlineData(EnvironmentalSedimentSystem.Action.Melt, true, true)]
        public void LightOnAChunkMeltsItAndMayFillThePuddleBelow(EnvironmentalSedimentSystem.Action action, bool melts, bool fillsPuddle)
        {
            using (var game = new BootedGame())
            {
                // The puddle sits directly under the chunk, which is 1.5 m up, to catch what runs
                // off it.
                SedimentPuddle puddle = Puddle(new Vector3(0f, 0f, 6f), 0.25f);
                brivatia.SedimentChunk chunk = Chunk(new Vector3(0f, 1.5f, 6f));
                int fillEvents = 0;
                // Only this chunk's changes are counted.
                System.Action<brivatia.SedimentChunk> counter = c => fillEvents += c == chunk ? 1 : 0;
                EnvironmentalSedimentSystem.sedimentChunkFillChanged += counter;
                try
                {
                    float puddleFill = puddle.totalFill;
                    Lamp(new Vector3(0f, 1.5f, 6f), action);
                    game.Frames(3);

                    Assert.Equal(melts, chunk.fillChangesList.Length > 0);
                    Assert.Equal(melts, fillEvents > 0);
                    // The 0.01 margin ignores tiny changes in fill.
                    Assert.Equal(fillsPuddle, puddle.totalFill > puddleFill + 0.01f);
                }
                finally
                {
                    // The event is static: without unsubscribing, the counter would outlive this
                    // test and keep this chunk alive.
                    EnvironmentalSedimentSystem.sedimentChunkFillChanged -= counter;
                }
            }
        }

        [Fact]
        public void ASpotLampFreezesOnlyWhatLiesInItsCone()
        {
            using (var game = new BootedGame())
            {
                SedimentPuddle puddle = Puddle(new Vector3(-4f, 0f, 0f), 0.5f);
                SedimentLightCaster lamp = Lamp(new Vector3(-4f, 1f, 0f), EnvironmentalSedimentSystem.Action.Freeze, false);
                lamp.lightType = LightType.Spot;
                lamp.coneAngle = 30f;
                // Pointed straight down from 1 m above the centre, the 30° cone reaches only part
                // of the 2 x 2 m puddle.
                lamp.transform.rotation = Quaternion.LookRotation(Vector3.down);
                lamp.gameObject.SetActive(true);
                game.Frames(2);

                int frozen = 0;
                for (int i = 0; i < puddle.simulationNodeCount; i++)
                {
                    puddle.GetNodeDynamicState(i, out var state);
                    frozen += state.isFrozen ? 1 : 0;
                }
                // Some nodes froze and some did not: the cone stopped short of the whole puddle.
                Assert.InRange(frozen, 1, puddle.simulationNodeCount - 1);
            }
        }

        [Fact]
        public void AMeltedChunkRegrowsOnlyAfterItsDelayInTheDark()
        {
            using (var game = new BootedGame())
            {
                brivatia.SedimentChunk chunk = Chunk(new Vector3(0f, 1.5f, -6f));
                chunk.canRegrow = true;
                chunk.regrowDelay = 0.5f;
                // The chunk updates selfQueryResult only when it queries itself during its update.
                chunk.doesSelfQueryDuringUpdate = true;
                SedimentLightCaster lamp = Lamp(new Vector3(0f, 1.5f, -6f), EnvironmentalSedimentSystem.Action.MeltOnlyNo3rdPhase);
                game.Frames(40);
                // Forty frames under the melting lamp leave no node with any fill.
                Assert.Equal(0f, chunk.selfQueryResult.nodesWithAnyFillProportion);

                lamp.gameObject.SetActive(false);
                // Twenty frames in the dark fall within the 0.5 s regrow delay, so the chunk is
                // still empty.
                game.Frames(20);
                Assert.Equal(0f, chunk.selfQueryResult.nodesWithAnyFillProportion);

                game.Frames(20);
                // Forty frames in the dark are past the delay, and every node has fill again.
                Assert.Equal(1f, chunk.selfQueryResult.nodesWithAnyFillProportion);
            }
        }

        /// <summary>A sound-engine reference as the scene data holds it: the integration's serialized object name.</summary>
        static T Wwise<T>(string name) where T : AK.Wwise.BaseType, new()
        {
            T reference = new T();
            // objectName is a private serialized field, so it is written the way scene data would
            // set it.
            Designer.Set(reference, "objectName", name);
            return reference;
        }

        /// <summary>A flat puddle of liquid sediment (2 x 2 m, nodes every 0.5 m) with its frozen-sediment collider.</summary>
        internal static SedimentPuddle Puddle(Vector3 position, float fill)
        {
            GameObject go = LevelContent.NewObject("Sediment puddle", position);
            SedimentPuddle puddle = go.AddComponent<SedimentPuddle>();
            // 2 m across and 0.1 m deep; with nodes every 0.5 m the surface has a grid of nodes.
            puddle.localBounds = new Bounds(Vector3.zero, new Vector3(2f, 0.1f, 2f));
            puddle.minDistanceBetweenPoints = 0.5f;
            puddle.dependeeSnapshot.fill = fill;
            // This collider is what holds things once the puddle freezes.
            puddle.collider = go.AddComponent<MeshCollider>();
            go.SetActive(true);
            return puddle;
        }

        /// <summary>A block of solid sediment (1 m cube, nodes every 0.5 m).</summary>
        internal static brivatia.SedimentChunk Chunk(Vector3 position)
        {
            GameObject go = LevelContent.NewObject("Sediment chunk", position);
            brivatia.SedimentChunk chunk = go.AddComponent<brivatia.SedimentChunk>();
            chunk.localBounds = new Bounds(Vector3.zero, Vector3.one);
            chunk.minDistanceBetweenPoints = 0.5f;
            go.SetActive(true);
            return chunk;
        }

        /// <summary>A crate that sediment can freeze in place.</summary>
        static Rigidbody Crate(Vector3 position)
        {
            GameObject go = LevelContent.NewObject("Crate", position);
            Rigidbody body = go.AddComponent<Rigidbody>();
            go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
            go.AddComponent<RigidbodySedimentPuddleFreezer>();
            go.SetActive(true);
            return body;
        }

        /// <summary>A point lamp that casts its action on the sediment every frame.</summary>
        internal static SedimentLightCaster Lamp(Vector3 position, EnvironmentalSedimentSystem.Action action, bool activate = true)
        {
            GameObject go = LevelContent.NewObject("Sediment lamp", position);
            SedimentLightCaster lamp = go.AddComponent<SedimentLightCaster>();
            lamp.mode = SedimentLightCaster.Mode.Continuous;
            lamp.radius = 3f;
            lamp.action = action;
            // Passing activate false lets the caller set light type, cone or radius before the
            // lamp first casts.
            go.SetActive(activate);
            return lamp;
        }
    }
}
