// Cutscenes and timeline sequences (BrivatiaSequenceTrigger, BrivatiaSequenceController, SetTimelineProgress).
using brivatia;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class CutsceneTests
    {
        /// <summary>A sequence as a level holds it: a director playing a timeline of one animation track whose clip
        /// lasts `length` seconds, and the sequence controller on the same object.</summary>
        static BrivatiaSequenceController Sequence(string name, double length)
        {
            TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            timeline.name = name + "_Timeline";
            // A timeline's duration follows from its clips, so this one clip's length is the
            // sequence's length.
            timeline.CreateTrack<AnimationTrack>(null, "Gate").CreateDefaultClip().duration = length;

            GameObject go = new GameObject(name);
            // Components added while the object is inactive do not wake until it is activated. So
            // the director and controller wake with the timeline already assigned.
            go.SetActive(false);
            go.AddComponent<PlayableDirector>().playableAsset = timeline;
            BrivatiaSequenceController controller = go.AddComponent<BrivatiaSequenceController>();
            go.SetActive(true);
            return controller;
        }

        static BrivatiaSequenceTrigger Trigger(BrivatiaSequenceTrigger.eMode mode, BrivatiaSequenceController start)
        {
            GameObject go = new GameObject("SequenceTrigger");
            // Likewise, the mode and sequence are set before the trigger wakes. The
            // once-when-first-active mode acts on that first activation.
            go.SetActive(false);
            BrivatiaSequenceTrigger trigger = go.AddComponent<BrivatiaSequenceTrigger>();
            trigger.mode = mode;
            trigger.startThisSequence = start;
            go.SetActive(true);
            return trigger;
        }

        static PlayableDirector Director(BrivatiaSequenceController sequence)
        {
            return sequence.GetComponent<PlayableDirector>();
        }

        [Fact]
        public void TriggerPlaysTheSequenceToItsEndThenItIsFinished()
        {
            using (BootedGame game = new BootedGame())
            {
                BrivatiaSequenceController cutscene = Sequence("Cutscene_Gate", 0.5);
                Trigger(BrivatiaSequenceTrigger.eMode.TriggerOnceWhenFirstActive, cutscene);
                game.Frames(3);

                Assert.True(cutscene.IsPlaying);
                Assert.Equal(BrivatiaSequenceController.eState.RunningSequence, cutscene.currentState);
                game.Frames(10);
                // 13 frames in is about 0.22 s at 60 frames a second; the range allows for the
                // first frames before playback.
                Assert.InRange(cutscene.GetAnimTime(), 0.2f, 0.6f);

                // 43 frames is about 0.72 s, past the 0.5 s clip.
                game.Frames(30);
                Assert.False(cutscene.IsPlaying);
                Assert.True(cutscene.HasBeenTriggeredOrSkippedAndIsNoLongerPlaying);
                Assert.Equal(BrivatiaSequenceController.eState.WaitingForTrigger, cutscene.currentState);
                // The finished sequence leaves its director paused, not stopped.
                Assert.Equal(PlayState.Paused, Director(cutscene).state);
            }
        }

        /// <summary>Re-enabling a trigger re-arms it: once-only mode never fires again, every-time mode replays.</summary>
        [Theory]
        [InlineData(BrivatiaSequenceTrigger.eMode.TriggerOnceWhenFirstActive, false)]
        [InlineData(BrivatiaSequenceTrigger.eMode.TriggerEveryTimeEnabled, true)]
        public void ReenablingTheTriggerReplaysOnlyInEveryTimeMode(BrivatiaSequenceTrigger.eMode mode, bool replays)
        {
            using (BootedGame game = new BootedGame())
            {
                // A 0.1 s clip is over well within 20 frames.
                BrivatiaSequenceController cutscene = Sequence("Cutscene_Gate", 0.1);
                BrivatiaSequenceTrigger trigger = Trigger(mode, cutscene);
                game.Frames(20);
                Assert.True(cutscene.HasBeenTriggeredOrSkippedAndIsNoLongerPlaying);

                // One frame inactive lets the trigger's disable run before it is enabled again.
                trigger.gameObject.SetActive(false);
                game.Frames(1);
                trigger.gameObject.SetActive(true);
                game.Frames(3);

                Assert.Equal(replays, cutscene.IsPlaying);
            }
        }

        [Fact]
        public void StartingASequenceStopsTheSequencesTheTriggerLists()
        {
            using (BootedGame game = new BootedGame())
            {
                // At 30 s long, the loop is still running when the cutscene starts.
                BrivatiaSequenceController idleLoop = Sequence("Idle_Loop", 30);
                idleLoop.RequestStartPlaying();
                game.Frames(3);
                Assert.True(idleLoop.IsPlaying);

                BrivatiaSequenceController cutscene = Sequence("Cutscene_Gate", 2);
                BrivatiaSequenceTrigger trigger = Trigger(BrivatiaSequenceTrigger.eMode.TriggerOnceWhenFirstActive, cutscene);
                trigger.stopTheseSequences.Add(idleLoop);
                game.Frames(3);

                Assert.True(cutscene.IsPlaying);
                Assert.False(idleLoop.IsPlaying);
                // The stopped sequence is also rewound to its start.
                Assert.Equal(0.0, Director(idleLoop).time);
            }
        }

        /// <summary>A stop only counts for a running sequence: asked before the start, it does not end the later run.</summary>
        [Fact]
        public void AStopRequestEndsOnlyARunningSequence()
        {
            using (BootedGame game = new BootedGame())
            {
                BrivatiaSequenceController cutscene = Sequence("Cutscene_Gate", 2);
                game.Frames(2);
                // This stop comes before any start and is ignored, so the start after it still
                // plays.
                cutscene.RequestStopPlaying();
                cutscene.RequestStartPlaying();
                game.Frames(5);
                Assert.True(cutscene.IsPlaying);

                cutscene.RequestStopPlaying();
                game.Frames(2);
                Assert.False(cutscene.IsPlaying);
                Assert.Equal(BrivatiaSequenceController.eState.WaitingForTrigger, cutscene.currentState);
                Assert.Equal(PlayState.Paused, Director(cutscene).state);
            }
        }

        [Fact]
        public void ASkippedSequenceHoldsItsLastFrameAndNeverPlays()
        {
            using (BootedGame game = new BootedGame())
            {
                BrivatiaSequenceController cutscene = Sequence("Cutscene_Gate", 2);
                game.Frames(2);
                cutscene.RequestSkipSequence();
                game.Frames(2);
                Assert.True(cutscene.IsSkipped);
                Assert.True(cutscene.HasBeenTriggeredOrSkippedAndIsNoLongerPlaying);

                cutscene.RequestStartPlaying();
                game.Frames(10);
                Assert.False(cutscene.IsPlaying);
                // Skipping leaves the director at the clip's end, 2 s, and the later start does
                // not move it.
                Assert.Equal(2.0, Director(cutscene).time);
            }
        }

        /// <summary>A cutscene with the player's animation track (named after the player's prefab), authored on a preview
        /// of the player's model placed where the cutscene starts: once it plays, the player's timeline user brings the
        /// player to that place.</summary>
        [Fact]
        public void ACutsceneWithThePlayersTrackBringsThePlayerToWhereItWasAuthored()
        {
            using (BootedGame game = new BootedGame())
            {
                // The cast throws if the player's prefab is not an EntityAnimated.
                EntityAnimated prefab = (EntityAnimated)AppManagerSomerville.MasterGameDefinition.versionedEntities.FindEntityPrefab(game.Player.name);
                Animator preview = Object.Instantiate(prefab.spawnFromFbxPrefab);
                // Instantiate appends "(Clone)" to the name. Resetting it gives the preview the
                // model's own name.
                preview.name = prefab.spawnFromFbxPrefab.name;
                Vector3 start = game.Player.transform.position + new Vector3(2f, 0f, 0f);
                preview.transform.position = start;

                BrivatiaSequenceController cutscene = Sequence("Cutscene_Walk", 2);
                TimelineAsset timeline = (TimelineAsset)Director(cutscene).playableAsset;
                // The track is named after the player, which is how the cutscene ties it to the
                // player.
                TrackAsset track = timeline.CreateTrack<AnimationTrack>(null, game.Player.name);
                track.CreateDefaultClip().duration = 2;
                Director(cutscene).SetGenericBinding(track, preview);
                cutscene.RequestStartPlaying();
                game.Frames(30);

                Assert.True(cutscene.IsPlaying);
                Assert.True(game.Player.GetEntityComponent<EntityComponentTimelineUser>().IsInActiveTimeline);
                // On failure, the message shows where the player actually is.
                Assert.True((game.Player.transform.position - start).magnitude < 0.01f, game.Player.transform.position.ToString());
            }
        }

        /// <summary>SetTimelineProgress acts only when the active reload point is at or past its own (or, for this
        /// point only, equal to it); Start plays the sequence, Stop skips it.</summary>
        [Theory]
        [InlineData(true, true, SetTimelineProgress.Action.Start, true, false)]
        [InlineData(true, true, SetTimelineProgress.Action.Stop, false, true)]
        [InlineData(false, true, SetTimelineProgress.Action.Start, false, false)]
        [InlineData(true, false, SetTimelineProgress.Action.Start, true, false)]
        [InlineData(false, false, SetTimelineProgress.Action.Start, false, false)]
        public void ReloadPointDecidesWhetherTheSequenceStartsOrIsSkipped(bool reachedReloadPoint, bool forLaterPoints,
            SetTimelineProgress.Action action, bool expectPlaying, bool expectSkipped)
        {
            using (BootedGame game = new BootedGame())
            {
                GameProgressionReloadPoint start = AppManagerSomerville.MasterGameDefinition.gameProgressionDefinitionMaster.FindNamedReloadPoint("Level01_Start");
                if (reachedReloadPoint)
                {
                    AppManagerSomerville.singleton.SetActiveReloadPoint(start.developerName);
                }
                BrivatiaSequenceController cutscene = Sequence("Cutscene_Gate", 2);
                SetTimelineProgress progress = new GameObject("SetTimelineProgress").AddComponent<SetTimelineProgress>();
                progress.reloadPoint = start;
                progress.useForLaterReloadPoints = forLaterPoints;
                progress.action = action;
                progress.m_SequenceController = cutscene;
                // An unreached reload point never acts. A reached one starts or skips the sequence
                // whether or not later points are included, since the active point is this very
                // one.
                game.Frames(4);

                Assert.Equal(expectPlaying, cutscene.IsPlaying);
                Assert.Equal(expectSkipped, cutscene.IsSkipped);
                // Unity's == null is true for a destroyed object. In every row the component is
                // gone, whether it acted or not.
                Assert.True(progress == null);
            }
        }

        /// <summary>A cutscene with the track of an entity that is not an animated one (a cart with a model animator and a
        /// timeline user, from the entity bank): once it plays, the cart's timeline user is in control.</summary>
        [Fact]
        public void ACutsceneWithTheTrackOfAnEntityThatIsNotAnimatedTakesControlOfIt()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase prefab = PrefabAssets.Create("Cart").AddComponent<EntityBase>();
                prefab.assetTagID = PrefabAssets.Create("CartTag").AddComponent<AssetTagID>();
                prefab.useDebugDialog = false;
                Host.BootAssets.Child(prefab.gameObject, "Model").AddComponent<Animator>();
                Host.BootAssets.Child(prefab.gameObject, "EntityComponentTimelineUser").AddComponent<EntityComponentTimelineUser>();
                AppManagerSomerville.MasterGameDefinition.versionedEntities.entitiesInUse.Add(prefab);
                EntityBase cart = AppManagerSomerville.Helper_SpawnEntity(prefab, game.Player.transform.position + new Vector3(4f, 0f, 0f), Quaternion.identity);
                game.Frames(2);

                BrivatiaSequenceController cutscene = Sequence("Cutscene_Cart", 2);
                TimelineAsset timeline = (TimelineAsset)Director(cutscene).playableAsset;
                // The track is named after the prefab, not after the spawned cart.
                timeline.CreateTrack<AnimationTrack>(null, prefab.name).CreateDefaultClip().duration = 2;
                cutscene.RequestStartPlaying();
                game.Frames(30);

                Assert.True(cutscene.IsPlaying);
                Assert.True(cart.GetEntityComponent<EntityComponentTimelineUser>().IsInActiveTimeline);
                errors.AssertNone();
            }
        }
    }
}
