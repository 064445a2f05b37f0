// Light-signal communication - the start's player says words with its held powers (LeftAlt blue, LeftShift
// red, both purple), read as letters, words of its communication asset and sentences, and the council's replies.
using System;
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;
using State = brivatia.CommunicationStatesBase.State;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class CommunicationTests
    {
        /// <summary>A word of the player's communication asset, by its name (its letters), as level content refers to it.</summary>
        static CommunicationSequence Word(BootedGame game, string name)
        {
            CommunicationSequence[] words = game.Player.GetEntityComponent<EntityComponentChargePower>().CommunicationSequenceManager.sequences;
            CommunicationSequence word = Array.Find(words, w => w.name == name);
            Assert.NotNull(word);
            return word;
        }

        /// <summary>The player's keys, frame by frame: "R12 _6" holds LeftShift (red) for 12 frames, then nothing for
        /// 6; B is LeftAlt (blue), P both (purple).</summary>
        static void Play(BootedGame game, string script)
        {
            foreach (string part in script.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Input.SetKey(KeyCode.LeftAlt, part[0] == 'B' || part[0] == 'P');
                Input.SetKey(KeyCode.LeftShift, part[0] == 'R' || part[0] == 'P');
                game.Frames(int.Parse(part.Substring(1)));
            }
        }

        /// <summary>Words said letter by letter (each held a fifth of a second), then the silence that ends the sentence.</summary>
        static void Say(BootedGame game, string letters)
        {
            string script = "";
            foreach (char c in letters)
            {
                script += c + "12 _6 ";
            }
            Play(game, script + "_60");
        }

        /// <summary>The council as the level holds it: its visuals animator, the communication states (no light
        /// animation override, so its own lines are shown at once), the object it lights on minor confusion.</summary>
        static CouncilCommunicationStates NewCouncil()
        {
            GameObject go = LevelContent.NewObject("Council", Vector3.forward * 3f);
            CouncilCommunicationStates council = go.AddComponent<CouncilCommunicationStates>();
            council.visualsAnimator = go.AddComponent<Animator>();
            council.m_SignalAttention = false;
            council.m_ListeningToResponseDelay = 0.5f;
            council.m_EnableOnMinorConfusion = new GameObject("Confused");
            council.m_EnableOnMinorConfusion.SetActive(false);
            go.SetActive(true);
            return council;
        }

        static DialogueSequence Question(CommunicationSequence line, CommunicationSequence answer, EventData answeredEvent)
        {
            DialogueSequence question = ScriptableObject.CreateInstance<DialogueSequence>();
            question.name = "Question";
            question.speakerSequences = new[] { line };
            DialogueSequence.Answer reply = new DialogueSequence.Answer();
            reply.replySequences = new[] { answer };
            reply.m_event = answeredEvent;
            question.answers = new[] { reply };
            return question;
        }

        static EventData NewEvent(out List<string> fired)
        {
            List<string> log = new List<string>();
            EventData data = EventManager.CreateEventData("Answered_" + Guid.NewGuid().ToString("N"));
            EventManager.AddEventListener(data, () => log.Add(data.name));
            fired = log;
            return data;
        }

        [Fact]
        public void TheCouncilAsksAndTheRightLightWordsAnswerIt()
        {
            using (BootedGame game = new BootedGame())
            {
                ChargePlayer.Owning(game, true, true, false);
                CommunicationSequence yes = Word(game, "RBR");
                CouncilCommunicationStates council = NewCouncil();
                List<string> fired;
                EventData answered = NewEvent(out fired);

                LogicCommand_SetCommunicationsCouncil start = ScriptableObject.CreateInstance<LogicCommand_SetCommunicationsCouncil>();
                start.councilCommunicationStates = council.gameObject;
                start.sequence = Question(Word(game, "BBB"), yes, answered);
                LogicCommand_CouncilState waiting = ScriptableObject.CreateInstance<LogicCommand_CouncilState>();
                waiting.communicationStates = council;
                waiting.stateList.Add(State.Waiting_For_Response);
                LogicCommand_PlayerSequenceCheck heardYes = ScriptableObject.CreateInstance<LogicCommand_PlayerSequenceCheck>();
                heardYes.sequence = yes;
                heardYes.otherSeqeuncesToCheck = new List<CommunicationSequence>();
                GameObject go = LevelContent.NewObject("CouncilLogic", Vector3.zero);
                LinearGameplayLogic logic = go.AddComponent<LinearGameplayLogic>();
                logic.logicCommands = new LogicCommand[] { start, waiting, heardYes };
                go.SetActive(true);

                Assert.True(game.host.RunUntil(() => logic.GetCurrentCommandIndex() == 2, 60));
                Assert.Equal(State.Waiting_For_Response, council.CurrentState);

                Say(game, "RBR");
                Assert.True(logic.Ended());
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Signalling_Major_Understanding, 60));
                game.Frames(1);

                Assert.Equal(new[] { answered.name }, fired);
                Assert.True(council.visualsAnimator.GetBool(DroneCommunicationStates.trigger_CommunicationMajorUnderstand));
            }
        }

        /// <summary>Each letter needs its power held a tenth of a second (purple, switched straight to another power, a
        /// fifth); a word is three letters; a sentence ends after 0.7 s of silence, invalid if a word was left unfinished.</summary>
        [Theory]
        [InlineData("R12 _6 B12 _6 R12 _60", "RBR", 0)]
        [InlineData("R12 _6 B12 _60", "", 1)]
        [InlineData("R4 _6 B4 _6 R4 _60", "", 0)]
        [InlineData("P15 R2 _6 R12 _6 B12 _60", "PRB", 0)]
        [InlineData("R12 _6 B12 _6 R12 _6 P12 _6 B12 _6 R12 _60", "RBR+PBR", 0)]
        public void HeldPowersReadAsLettersWordsAndSentences(string script, string heard, int invalidSentences)
        {
            using (BootedGame game = new BootedGame())
            {
                ChargePlayer.Owning(game, true, true, true);
                List<string> sentences = new List<string>();
                int words = 0, invalid = 0;
                CommunicationSequenceManager.PlayerWord onWord = () => words++;
                CommunicationSequenceManager.ValidPlayerSequence onValid = (sentence, complete) => sentences.Add(string.Join("+", sentence.ConvertAll(w => w.name)));
                CommunicationSequenceManager.InvalidPlayerSequence onInvalid = () => invalid++;
                CommunicationSequenceManager.OnPlayerWord += onWord;
                CommunicationSequenceManager.OnValidPlayerSequence += onValid;
                CommunicationSequenceManager.OnInvalidPlayerSequence += onInvalid;
                try
                {
                    Play(game, script);
                }
                finally
                {
                    CommunicationSequenceManager.OnPlayerWord -= onWord;
                    CommunicationSequenceManager.OnValidPlayerSequence -= onValid;
                    CommunicationSequenceManager.OnInvalidPlayerSequence -= onInvalid;
                }

                Assert.Equal(heard == "" ? new string[0] : new[] { heard }, sentences);
                Assert.Equal(heard == "" ? 0 : heard.Split('+').Length, words);
                Assert.Equal(invalidSentences, invalid);
            }
        }

        /// <summary>A word, then a letter left unfinished when the silence ends the sentence: the sentence is invalid
        /// only, not also read afterwards as the word said before it.</summary>
        [Fact]
        public void AnUnfinishedWordAfterAWordEndsTheSentenceAsInvalidOnly()
        {
            using (BootedGame game = new BootedGame())
            {
                ChargePlayer.Owning(game, true, true, true);
                int valid = 0, invalid = 0;
                CommunicationSequenceManager.ValidPlayerSequence onValid = (sentence, complete) => valid++;
                CommunicationSequenceManager.InvalidPlayerSequence onInvalid = () => invalid++;
                CommunicationSequenceManager.OnValidPlayerSequence += onValid;
                CommunicationSequenceManager.OnInvalidPlayerSequence += onInvalid;
                try
                {
                    Play(game, "R12 _6 B12 _6 R12 _6 R12 _60");
                }
                finally
                {
                    CommunicationSequenceManager.OnValidPlayerSequence -= onValid;
                    CommunicationSequenceManager.OnInvalidPlayerSequence -= onInvalid;
                }

                Assert.Equal(1, invalid);
                Assert.Equal(0, valid);
            }
        }

        [Fact]
        public void TheCouncilIsConfusedByAWordThatIsNotItsAnswer()
        {
            using (BootedGame game = new BootedGame())
            {
                ChargePlayer.Owning(game, true, true, false);
                CouncilCommunicationStates council = NewCouncil();
                List<string> fired;
                council.ForceConversationStart(Question(Word(game, "BBB"), Word(game, "RBR"), NewEvent(out fired)));
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Waiting_For_Response, 30));

                Say(game, "RRR");
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Signalling_Minor_Confusion, 60));
                game.Frames(1);

                Assert.Empty(fired);
                Assert.True(council.m_EnableOnMinorConfusion.activeSelf);
            }
        }

        [Fact]
        public void AWordTheCouncilListensForStartsItsDialogueAndASingleUseOneIsUsedUp()
        {
            using (BootedGame game = new BootedGame())
            {
                ChargePlayer.Owning(game, true, true, false);
                CouncilCommunicationStates council = NewCouncil();
                DialogueSequence offer = ScriptableObject.CreateInstance<DialogueSequence>();
                offer.playerTrigger = Word(game, "BRB");
                offer.singleUseSequence = true;
                offer.speakerSequences = new[] { Word(game, "RRB") };
                offer.answers = new DialogueSequence.Answer[0];
                council.m_PlayerDriven_CommunicationSequences.Add(offer);
                council.AwakeCommunicationSequence(true);
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Waiting_For_Response, 30));

                Say(game, "BRB");
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Signalling_Major_Understanding, 60));

                Assert.Same(offer, council.ActiveDialogSequence);
                Assert.Empty(council.m_PlayerDriven_CommunicationSequences);
            }
        }

        [Theory]
        [InlineData(false, State.Signalling_Injured)]
        [InlineData(true, State.Waiting_For_Response)]
        public void HoldingPurpleOnTheCouncilPanicsThenInjuresItUnlessInjuriesWereStopped(bool stopInjuries, State afterLongHold)
        {
            using (BootedGame game = new BootedGame())
            {
                ChargePlayer.Owning(game, true, true, true);
                CouncilCommunicationStates council = NewCouncil();
                council.m_MinorPanicBuildUpTime = 0.5f;
                council.m_MajorPanicBuildUpTime = 0.5f;
                council.m_InjuredBuildUpTime = 0.5f;
                council.preventInjuriesAfterThisEvent = EventManager.CreateEventData("StopInjuries_" + Guid.NewGuid().ToString("N"));
                council.AwakeCommunicationSequence(true);
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Waiting_For_Response, 30));
                if (stopInjuries)
                {
                    EventManager.FireEvent(null, council.preventInjuriesAfterThisEvent);
                }

                List<State> states = new List<State>();
                for (int i = 0; i < 120; i++)
                {
                    Play(game, "P1");
                    if (states.Count == 0 || states[states.Count - 1] != council.CurrentState)
                    {
                        states.Add(council.CurrentState);
                    }
                }

                Assert.Equal(afterLongHold, council.CurrentState);
                if (!stopInjuries)
                {
                    Assert.Equal(new[] { State.Waiting_For_Response, State.Signalling_Minor_Panic, State.Signalling_Major_Panic, State.Signalling_Injured }, states);
                }
            }
        }

        /// <summary>A council switched off and on again during play still feels the purple power held on it.</summary>
        [Fact]
        public void ACouncilEnabledAgainStillPanicsWhenPurpleIsHeld()
        {
            using (BootedGame game = new BootedGame())
            {
                ChargePlayer.Owning(game, true, true, true);
                CouncilCommunicationStates council = NewCouncil();
                council.m_MinorPanicBuildUpTime = 0.5f;
                council.AwakeCommunicationSequence(true);
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Waiting_For_Response, 30));

                council.gameObject.SetActive(false);
                game.Frames(1);
                council.gameObject.SetActive(true);
                game.Frames(1);

                Play(game, "P60");
                Assert.Equal(State.Signalling_Minor_Panic, council.CurrentState);
            }
        }

        /// <summary>A drone's power sequence played as it is enabled can open with a red burst: the burst effect
        /// under its charge light plays.</summary>
        [Fact]
        public void ASequencePlayedOnEnableOpensWithItsRedBurst()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject lightGo = LevelContent.NewObject("Drone light", Vector3.forward * 3f);
                lightGo.AddComponent<Light>();
                lightGo.AddComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
                ChargeLight chargeLight = lightGo.AddComponent<ChargeLight>();
                chargeLight.chargeStyle = ChargeLight.eChargeStyle.Fixed;
                lightGo.SetActive(true);

                GameObject go = LevelContent.NewObject("Drone sequence", Vector3.forward * 3f);
                PowerSequencePrototype sequence = go.AddComponent<PowerSequencePrototype>();
                Designer.Set(sequence, "redBurstFX", PrefabAssets.Create("RedBurstFX").AddComponent<ParticleSystem>());
                sequence.chargeLight = chargeLight;
                sequence.powerSequence = new[] { PowerSequencePrototype.Power.RedBurst, PowerSequencePrototype.Power.BlueCharge };
                sequence.playOnEnabled = true;
                go.SetActive(true);

                ParticleSystem burst = lightGo.GetComponentInChildren<ParticleSystem>();
                Assert.NotNull(burst);
                Assert.True(burst.isPlaying);
                Assert.Equal(EntityComponentChargePower.Power.Red, chargeLight.currentCharge);
            }
        }
    }
}
