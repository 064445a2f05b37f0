// Job 40: light-signal communication - held powers read as letters, words and sentences, and the council's replies.
using System;
using System.Collections.Generic;
using brivatia;
using UnityEngine;
using Xunit;
using Power = brivatia.CommunicationSequence.Power;
using State = brivatia.CommunicationStatesBase.State;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class Job40CommunicationTests
    {
        const float Frame = Host.GameHost.FrameTime;

        static CommunicationSequence Word(string name, string letters)
        {
            CommunicationSequence word = ScriptableObject.CreateInstance<CommunicationSequence>();
            word.name = name;
            word.sequence = new Power[letters.Length];
            word.durations = new float[letters.Length];
            for (int i = 0; i < letters.Length; i++)
            {
                word.sequence[i] = Letter(letters[i]);
                word.durations[i] = 0.5f;
            }
            return word;
        }

        static Power Letter(char c)
        {
            switch (c)
            {
                case 'B': return Power.BlueCharge;
                case 'R': return Power.RedCharge;
                case 'P': return Power.PurpleCharge;
                default: return Power.None;
            }
        }

        /// <summary>The player's communication asset (the charge power's), cleared as the charge power does when
        /// its owner is set up.</summary>
        static CommunicationSequenceManager NewManager(params CommunicationSequence[] words)
        {
            CommunicationSequenceManager manager = ScriptableObject.CreateInstance<CommunicationSequenceManager>();
            manager.sequences = words;
            manager.ClearInternalData();
            return manager;
        }

        /// <summary>What the charge power hands the manager each frame: "R12 _6" holds red for 12 frames, then
        /// nothing for 6. Runs the game's frames alongside when a game is given.</summary>
        static void Feed(CommunicationSequenceManager manager, string script, BootedGame game = null)
        {
            foreach (string part in script.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                Power power = Letter(part[0]);
                int frames = int.Parse(part.Substring(1));
                for (int i = 0; i < frames; i++)
                {
                    manager.AddToSequence(power, Frame);
                    if (game != null)
                    {
                        game.Frames(1);
                    }
                }
            }
        }

        /// <summary>A word said letter by letter (each held a fifth of a second), then the silence that ends
        /// the sentence.</summary>
        static string Sentence(string letters)
        {
            string script = "";
            foreach (char c in letters)
            {
                script += c + "12 _6 ";
            }
            return script + "_60";
        }

        /// <summary>The council as the level holds it: its visuals animator, the communication states (no light
        /// animation override, so its own lines are shown at once), the object it lights on minor confusion.</summary>
        static CouncilCommunicationStates NewCouncil()
        {
            GameObject go = new GameObject("Council");
            go.SetActive(false);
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
                CommunicationSequence hello = Word("Hello", "BBB");
                CommunicationSequence yes = Word("Yes", "RBR");
                CommunicationSequenceManager manager = NewManager(hello, yes);
                CouncilCommunicationStates council = NewCouncil();
                List<string> fired;
                EventData answered = NewEvent(out fired);

                LogicCommand_SetCommunicationsCouncil start = ScriptableObject.CreateInstance<LogicCommand_SetCommunicationsCouncil>();
                start.councilCommunicationStates = council.gameObject;
                start.sequence = Question(hello, yes, answered);
                LogicCommand_CouncilState waiting = ScriptableObject.CreateInstance<LogicCommand_CouncilState>();
                waiting.communicationStates = council;
                waiting.stateList.Add(State.Waiting_For_Response);
                LogicCommand_PlayerSequenceCheck heardYes = ScriptableObject.CreateInstance<LogicCommand_PlayerSequenceCheck>();
                heardYes.sequence = yes;
                heardYes.otherSeqeuncesToCheck = new List<CommunicationSequence>();
                LinearGameplayLogic logic = new GameObject("CouncilLogic").AddComponent<LinearGameplayLogic>();
                logic.logicCommands = new LogicCommand[] { start, waiting, heardYes };

                Assert.True(game.host.RunUntil(() => logic.GetCurrentCommandIndex() == 2, 60));
                Assert.Equal(State.Waiting_For_Response, council.CurrentState);

                Feed(manager, Sentence("RBR"), game);
                Assert.True(logic.Ended());
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Signalling_Major_Understanding, 60));
                game.Frames(1);

                Assert.Equal(new[] { answered.name }, fired);
                Assert.True(council.visualsAnimator.GetBool(DroneCommunicationStates.trigger_CommunicationMajorUnderstand));
            }
        }

        [Theory]
        [InlineData("R12 _6 B12 _6 R12 _60", 1, 1, 0)]
        [InlineData("R12 _6 R12 _6 R12 _60", 0, 0, 1)]
        [InlineData("R12 _6 B12 _60", 0, 0, 1)]
        [InlineData("R4 _6 B4 _6 R4 _60", 0, 0, 0)]
        [InlineData("P15 R2 _6 R12 _6 B12 _60", 1, 1, 0)]
        [InlineData("R12 _6 B12 _6 R12 _6 R12 _6 B12 _6 R12 _60", 2, 1, 0)]
        public void HeldPowersReadAsLettersWordsAndSentences(string script, int words, int validSentences, int invalidSentences)
        {
            CommunicationSequenceManager manager = NewManager(Word("Yes", "RBR"), Word("Look", "PRB"));
            int wordCount = 0, valid = 0, invalid = 0;
            CommunicationSequenceManager.PlayerWord onWord = () => wordCount++;
            CommunicationSequenceManager.ValidPlayerSequence onValid = (sentence, complete) => valid++;
            CommunicationSequenceManager.InvalidPlayerSequence onInvalid = () => invalid++;
            CommunicationSequenceManager.OnPlayerWord += onWord;
            CommunicationSequenceManager.OnValidPlayerSequence += onValid;
            CommunicationSequenceManager.OnInvalidPlayerSequence += onInvalid;
            try
            {
                Feed(manager, script);
            }
            finally
            {
                CommunicationSequenceManager.OnPlayerWord -= onWord;
                CommunicationSequenceManager.OnValidPlayerSequence -= onValid;
                CommunicationSequenceManager.OnInvalidPlayerSequence -= onInvalid;
            }

            Assert.Equal(words, wordCount);
            Assert.Equal(validSentences, valid);
            Assert.Equal(invalidSentences, invalid);
        }

        [Theory]
        [InlineData("RRR", State.Signalling_Minor_Confusion, false)]
        [InlineData("RBR", State.Signalling_Major_Understanding, true)]
        public void TheCouncilUnderstandsOnlyTheAnswersItKnows(string reply, State reached, bool answered)
        {
            using (BootedGame game = new BootedGame())
            {
                CommunicationSequence hello = Word("Hello", "BBB");
                CommunicationSequence yes = Word("Yes", "RBR");
                CommunicationSequenceManager manager = NewManager(hello, yes, Word("No", "RRR"));
                CouncilCommunicationStates council = NewCouncil();
                List<string> fired;
                council.ForceConversationStart(Question(hello, yes, NewEvent(out fired)));
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Waiting_For_Response, 30));

                Feed(manager, Sentence(reply), game);
                Assert.True(game.host.RunUntil(() => council.CurrentState == reached, 60));
                game.Frames(1);

                Assert.Equal(answered, fired.Count == 1);
                Assert.Equal(!answered, council.m_EnableOnMinorConfusion.activeSelf);
            }
        }

        [Fact]
        public void AWordTheCouncilListensForStartsItsDialogueAndASingleUseOneIsUsedUp()
        {
            using (BootedGame game = new BootedGame())
            {
                CommunicationSequence help = Word("Help", "BRB");
                CommunicationSequenceManager manager = NewManager(help);
                CouncilCommunicationStates council = NewCouncil();
                DialogueSequence offer = ScriptableObject.CreateInstance<DialogueSequence>();
                offer.playerTrigger = help;
                offer.singleUseSequence = true;
                offer.speakerSequences = new[] { Word("Follow", "RRB") };
                offer.answers = new DialogueSequence.Answer[0];
                council.m_PlayerDriven_CommunicationSequences.Add(offer);
                council.AwakeCommunicationSequence(true);
                Assert.True(game.host.RunUntil(() => council.CurrentState == State.Waiting_For_Response, 30));

                Feed(manager, Sentence("BRB"), game);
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
                CommunicationSequenceManager manager = NewManager();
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
                    Feed(manager, "P1", game);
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
    }
}
