// Audio: the game's sound players post events, parameters and bank loads to the sound-engine stand-in.
using System.Linq;
using System.Reflection;
using brivatia;
using Brivatia;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class AudioTests
    {
        /// <summary>A Wwise reference as the scene data holds it: the integration's serialized object name.</summary>
        static T Wwise<T>(string name) where T : AK.Wwise.BaseType, new()
        {
            T reference = new T();
            // The reference carries only this private name; the event and parameter IDs then come
            // from GetIDFromString of the name.
            typeof(AK.Wwise.BaseType).GetField("objectName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(reference, name);
            return reference;
        }

        static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        static AkSoundEngine.PostedEvent LastPost(string eventName, GameObject on)
        {
            // The newest post of that event on that object, or null if it was never posted there.
            return AkSoundEngine.PostedEvents.LastOrDefault(p => p.EventName == eventName && p.GameObject == on);
        }

        static float ObjectRtpc(string rtpc, GameObject on, out AkRTPCValue_type from)
        {
            float value;
            // The type goes in as the scope asked for and comes back as the scope the value was
            // read from.
            int type = (int)AkRTPCValue_type.RTPCValue_GameObject;
            AkSoundEngine.GetRTPCValue(AkSoundEngine.GetIDFromString(rtpc), on, 0, out value, ref type);
            from = (AkRTPCValue_type)type;
            return value;
        }

        static float GlobalRtpc(string rtpc)
        {
            float value;
            int type = (int)AkRTPCValue_type.RTPCValue_Global;
            AkSoundEngine.GetRTPCValue(AkSoundEngine.GetIDFromString(rtpc), null, 0, out value, ref type);
            return value;
        }

        /// <summary>A level object with an AudioEvent whose start and stop are posted for the given reasons.</summary>
        static AudioEvent PlaceAudioEvent(string name, string start, string stop, int startReason, int stopReason)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            AudioEvent audio = go.AddComponent<AudioEvent>();
            audio.startEvent = Wwise<AK.Wwise.Event>(start);
            audio.stopEvent = Wwise<AK.Wwise.Event>(stop);
            // EventPostReason is private to AudioEvent, so the ints below are turned into its
            // members by value.
            SetField(audio, "startEventReason", System.Enum.ToObject(audio.GetType().GetNestedType("EventPostReason", BindingFlags.NonPublic), startReason));
            SetField(audio, "stopEventReason", System.Enum.ToObject(audio.GetType().GetNestedType("EventPostReason", BindingFlags.NonPublic), stopReason));
            return audio;
        }

        /// <summary>While it lives, posted sounds play on (long sounds and loops) instead of ending at the engine's next tick.</summary>
        sealed class LongSounds : System.IDisposable
        {
            public LongSounds()
            {
                // This is static engine state. Dispose puts it back to 0 so later tests again see
                // sounds end on the next tick.
                AkSoundEngine.StandInEventDuration = 1000f;
            }

            public void Dispose()
            {
                AkSoundEngine.StandInEventDuration = 0f;
            }
        }

        /// <summary>
        /// These must equal the values of AudioEvent's EventPostReason members they stand for.
        /// </summary>
        const int OnStart = 0;
        const int OnPlayerZoneEnter = 6;
        const int OnPlayerZoneExit = 7;
        const int None = 8;

        /// <summary>The start's audio manager starts the music as it starts, and posts the fades and the pause through
        /// the game's audio layer, each on its own sound object.</summary>
        [Fact]
        public void TheAudioManagerStartsTheMusicAndSoundsTheFadesAndThePause()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject audio = GameAudioManager.instance.gameObject;
                Assert.NotNull(LastPost("StartMusic", audio));
                Assert.NotNull(LastPost("FadeInStarted", audio));

                // A time scale of 0 is the pause; setting it back to 1 resumes.
                AppManagerSomerville.singleton.SetFrameTimeScale(0f);
                game.Frames(2);
                Assert.NotNull(LastPost("PauseGame", audio));
                AppManagerSomerville.singleton.SetFrameTimeScale(1f);
                game.Frames(2);
                Assert.NotNull(LastPost("ResumeGame", audio));

                // The quit is asked for only once the fade-in has finished.
                Assert.True(game.host.RunUntil(() => AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn(), 120));
                Host.GameHost.RequestQuit();
                game.Frames(2);
                Assert.NotNull(LastPost("FadeOutStart", audio));
            }
        }

        [Fact]
        public void SoundsOfAnEntityAndALampReachTheSoundEngineWithTheirObjectsAndParameters()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject player = game.Player.gameObject;
                AudioEvent breath = player.AddComponent<AudioEvent>();
                breath.startEvent = Wwise<AK.Wwise.Event>("Play_Player_Breath");

                GameObject lamp = new GameObject("Lamp");
                // Kept inactive until every reference is wired, so the components start with their
                // fields set.
                lamp.SetActive(false);
                lamp.AddComponent<Light>();
                lamp.AddComponent<HDAdditionalLightData>();
                Light_Flicker flicker = lamp.AddComponent<Light_Flicker>();
                // A flat curve makes the flicker magnitude 0.25 at every time, so the parameter
                // read below is exact.
                flicker.lightFlicker = AnimationCurve.Linear(0f, 0.25f, 1f, 0.25f);
                LightFlickerAudio hum = lamp.AddComponent<LightFlickerAudio>();
                hum.lightFlicker = flicker;
                hum.lightOnEvent = Wwise<AK.Wwise.Event>("Play_Lamp_Hum");
                hum.lightOffEvent = Wwise<AK.Wwise.Event>("Stop_Lamp_Hum");
                hum.lightFlickerMagnitudeRtpc = Wwise<AK.Wwise.RTPC>("Lamp_Flicker");
                lamp.SetActive(true);

                game.Frames(3);

                AkSoundEngine.PostedEvent breathPost = LastPost("Play_Player_Breath", player);
                Assert.NotNull(breathPost);
                Assert.Equal(AkSoundEngine.GetIDFromString("Play_Player_Breath"), breathPost.EventId);
                AkSoundEngine.PostedEvent humPost = LastPost("Play_Lamp_Hum", lamp);
                Assert.NotNull(humPost);
                Assert.Equal(AkSoundEngine.GetIDFromString("Play_Lamp_Hum"), humPost.EventId);
                AkRTPCValue_type from;
                Assert.Equal(0.25f, ObjectRtpc("Lamp_Flicker", lamp, out from));
                Assert.Equal(AkRTPCValue_type.RTPCValue_GameObject, from);
                // The lamp's value stays on the lamp; the player never had it set and reads 0.
                Assert.Equal(0f, ObjectRtpc("Lamp_Flicker", player, out from));
            }
        }

        [Fact]
        public void ZoneAudioEventStartsWhenThePlayerEntersAndStopsWhenThePlayerLeaves()
        {
            using (BootedGame game = new BootedGame())
            using (new LongSounds())
            {
                AudioEvent audio = PlaceAudioEvent("Cave", "Play_Cave_Drips", "Stop_Cave_Drips", OnPlayerZoneEnter, OnPlayerZoneExit);
                GameObject zone = audio.gameObject;
                zone.AddComponent<ShapeCollection>();
                zone.AddComponent<ZoneBase>();
                zone.AddComponent<ShapeSphere>();
                // The player at the origin is 20 units away, outside. At (20, 1, 0) it is 1 unit
                // from the centre of a sphere scaled by 3, inside.
                zone.transform.position = new Vector3(20f, 0f, 0f);
                zone.transform.localScale = new Vector3(3f, 3f, 3f);
                zone.SetActive(true);
                game.Frames(3);
                Assert.Null(LastPost("Play_Cave_Drips", zone));

                game.Player.transform.position = new Vector3(20f, 1f, 0f);
                game.Frames(3);
                Assert.NotNull(LastPost("Play_Cave_Drips", zone));
                Assert.Null(LastPost("Stop_Cave_Drips", zone));

                game.Player.transform.position = new Vector3(0f, 1f, 0f);
                game.Frames(3);
                Assert.NotNull(LastPost("Stop_Cave_Drips", zone));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisablingAnAudioEventPausesWithPauseEventsElseStopsTheSound(bool withPauseEvents)
        {
            using (BootedGame game = new BootedGame())
            {
                // No stop event and no stop reason, so only disabling can end the radio.
                AudioEvent audio = PlaceAudioEvent("Radio", "Play_Radio", "", OnStart, None);
                if (withPauseEvents)
                {
                    audio.pauseEvent = Wwise<AK.Wwise.Event>("Pause_Radio");
                    audio.unpauseEvent = Wwise<AK.Wwise.Event>("Resume_Radio");
                }
                // Long sounds keep the radio playing until it is disabled; otherwise it would
                // already have ended.
                using (new LongSounds())
                {
                    audio.gameObject.SetActive(true);
                    game.Frames(3);
                    AkSoundEngine.PostedEvent playing = LastPost("Play_Radio", audio.gameObject);
                    Assert.True(playing.IsPlaying);

                    audio.gameObject.SetActive(false);
                    game.Frames(2);

                    Assert.Equal(withPauseEvents, LastPost("Pause_Radio", audio.gameObject) != null);
                    // A paused sound still counts as playing. Without pause events, disabling
                    // stops it.
                    Assert.Equal(withPauseEvents, playing.IsPlaying);
                }
            }
        }

        [Fact]
        public void AudioEventReportsTheEndOfItsSoundOnlyWhenAskedTo()
        {
            using (BootedGame game = new BootedGame())
            {
                // No LongSounds here, so both sounds end within the four frames; only the event
                // asking for a callback reports it.
                AudioEvent told = PlaceAudioEvent("Bell", "Play_Bell", "", OnStart, None);
                told.callbackOnEnd = true;
                AudioEvent silent = PlaceAudioEvent("Gong", "Play_Gong", "", OnStart, None);
                int toldEnded = 0;
                int silentEnded = 0;
                told.eventEnded += () => toldEnded++;
                silent.eventEnded += () => silentEnded++;
                told.gameObject.SetActive(true);
                silent.gameObject.SetActive(true);

                game.Frames(4);

                Assert.NotNull(LastPost("Play_Bell", told.gameObject));
                Assert.NotNull(LastPost("Play_Gong", silent.gameObject));
                Assert.Equal(1, toldEnded);
                Assert.Equal(0, silentEnded);
            }
        }

        [Fact]
        public void GlobalParameterSetTwiceInAFrameKeepsTheLargerValueAndLocalOnesStayOnTheirObject()
        {
            using (BootedGame game = new BootedGame())
            {
                AK.Wwise.RTPC wind = Wwise<AK.Wwise.RTPC>("Wind_Strength");
                // Both are set in the same frame; the larger, 0.7, is what reaches the engine.
                SetRTPC.SetValueWithParameters(0.7f, wind, true, null);
                SetRTPC.SetValueWithParameters(0.3f, wind, true, null);
                game.Frames(1);
                Assert.Equal(0.7f, GlobalRtpc("Wind_Strength"));

                // In a later frame a smaller value is taken, so the larger-wins rule holds only
                // within one frame.
                SetRTPC.SetValueWithParameters(0.2f, wind, true, null);
                game.Frames(1);
                Assert.Equal(0.2f, GlobalRtpc("Wind_Strength"));

                GameObject fan = new GameObject("Fan");
                AudioObject fanAudio = brivatia.AudioObjectManager.Register(fan);
                // Set on the fan's own sound object, so the global 0.2 is left as it is.
                SetRTPC.SetValueWithParameters(0.9f, wind, false, fanAudio);
                game.Frames(1);
                AkRTPCValue_type from;
                Assert.Equal(0.9f, ObjectRtpc("Wind_Strength", fan, out from));
                Assert.Equal(AkRTPCValue_type.RTPCValue_GameObject, from);
                Assert.Equal(0.2f, GlobalRtpc("Wind_Strength"));
            }
        }

        [Fact]
        public void BankSharedByTwoLoadersStaysLoadedUntilTheLastOneGoes()
        {
            using (BootedGame game = new BootedGame())
            {
                AK.Wwise.Bank bank = Wwise<AK.Wwise.Bank>("Caves");
                SoundBankLoader first = NewLoader("CaveAmbience", bank);
                SoundBankLoader second = NewLoader("CaveCreatures", bank);
                // The bank is loaded as soon as the loaders activate, before any frame runs.
                Assert.True(AudioDataManager.IsBankLoaded(bank));

                // With one loader gone the other still holds the bank; it unloads only when the
                // count reaches zero.
                Object.Destroy(first.gameObject);
                game.Frames(1);
                Assert.True(AudioDataManager.IsBankLoaded(bank));

                Object.Destroy(second.gameObject);
                game.Frames(1);
                Assert.False(AudioDataManager.IsBankLoaded(bank));
            }
        }

        /// <summary>An item's interaction sounds: the start sound when the player takes hold of the item, the stop sound
        /// when the player lets go.</summary>
        [Fact]
        public void ItemInteractionSoundStopsWhenThePlayerLetsGo()
        {
            using (BootedGame game = new BootedGame())
            {
                game.Player.transform.position = new Vector3(0f, 1f, 0f);
                GameObject crank = new GameObject("Crank");
                crank.SetActive(false);
                // It sits 0.7 units in front of the player at the same height, where holding Left
                // Control takes hold of it.
                crank.transform.position = new Vector3(0f, 1f, 0.7f);
                CharacterItemInteractionBase item = crank.AddComponent<CharacterItemInteractionBase>();
                ItemInteractionAudio sounds = crank.AddComponent<ItemInteractionAudio>();
                sounds.startInteracting = Wwise<AK.Wwise.Event>("Play_Crank");
                sounds.stopInteracting = Wwise<AK.Wwise.Event>("Stop_Crank");
                // Empty, so only the start and stop sounds are posted.
                sounds.interactionAmountEvents = new ThresholdAudioEventWrapper[0];
                crank.SetActive(true);
                game.Frames(3);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Assert.True(item.IsInUse);
                Assert.NotNull(LastPost("Play_Crank", crank));
                Assert.Null(LastPost("Stop_Crank", crank));

                Input.SetKey(KeyCode.LeftControl, false);
                game.Frames(3);
                Assert.False(item.IsInUse);
                Assert.NotNull(LastPost("Stop_Crank", crank));
            }
        }

        static SoundBankLoader NewLoader(string name, AK.Wwise.Bank bank)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            SoundBankLoader loader = go.AddComponent<SoundBankLoader>();
            loader.SoundBank = bank;
            go.SetActive(true);
            return loader;
        }
    }
}
