// NPC companions (navigation-interaction behaviours travelling to objects) and the dog (EntityComponentAIDogBrain).
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class CompanionTests
    {
        [Fact]
        public void CompanionWalksToItsGotoTargetBeforeTheBoxGoesOn()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase npc;
                AIScene.Walker("Companion", new Vector3(0f, 0f, 4f), out npc);
                GameObject spot = AIScene.Place("MeetingSpot", new Vector3(0f, 0f, 10f), go => { });
                GameObject gate = AIScene.Place("Gate", new Vector3(5f, 0f, 5f), go => { });
                AIControlBox box = AIScene.ControlBox("GotoBox", npc, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    AIScene.Command<EntityAICommandGoToTarget>(c => c.Target = spot),
                    AIScene.Command<EntityAICommandGameObjectCommand>(c => { c.command = EntityAICommandGameObjectCommand.eCommand.Disable; c.Target = gate; }));

                game.Frames(60);
                Assert.True(npc.WorldPosition.z > 4.5f);
                Assert.True(gate.activeSelf);

                Assert.True(game.host.RunUntil(() => box.IsAIControlBoxFinished(), 600));
                Assert.False(gate.activeSelf);
                Assert.True((npc.WorldPosition - spot.transform.position).magnitude <= 1.1f);
                errors.AssertNone();
            }
        }

        /// <summary>The dog as its prefab holds it: an EntityDog with its model's animator control, whose AI manager holds
        /// the dog brain and the navigation behaviours it steers with (on the floating mover).</summary>
        static EntityComponentAIDogBrain PlaceDog(Vector3 position, out EntityBase dog)
        {
            EntityComponentAIDogBrain brain = null;
            dog = AIScene.Entity<EntityDog>("Dog", position, go =>
            {
                EntityComponentAnimatorControl animatorControl = AIScene.Part<EntityComponentAnimatorControl>(go);
                animatorControl.animator = BootAssets.Child(go, "Model").AddComponent<Animator>();
                EntityComponentFloatingMover mover = AIScene.Part<EntityComponentFloatingMover>(go);
                mover.maxSpeed = 3f;
                mover.acceleration = 6f;
                mover.faceDirectionOfTravel = true;
                mover.characterSettings = mover.gameObject.AddComponent<CharacterMoverSettings>();
                GameObject manager = AIScene.Part<EntityComponentAIManager>(go).gameObject;
                EntityComponentAINavigationInteractionBehaviours nav = AIScene.Part<EntityComponentAINavigationInteractionBehaviours>(manager);
                nav.navAgentType = EntityComponentAINavigationInteractionBehaviours.eAgentType.Dog;
                nav.simpleMover = mover;
                brain = AIScene.Part<EntityComponentAIDogBrain>(manager);
                brain.navigationInteractionBehaviours = nav;
            });
            return brain;
        }

        static EntityAICommand DogCommand(EntityAICommandSetDogCommand.eCommand command)
        {
            return AIScene.Command<EntityAICommandSetDogCommand>(c => c.command = command);
        }

        /// <summary>Told to follow its owner (the player), the dog catches up with the player who walks off.</summary>
        [Fact]
        public void DogFollowsThePlayerWhoWalksAway()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase dog;
                EntityComponentAIDogBrain brain = PlaceDog(new Vector3(0f, 0f, -2f), out dog);
                AIScene.ControlBox("DogBox", dog, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    DogCommand(EntityAICommandSetDogCommand.eCommand.FollowOwner));

                Transform player = game.Player.transform;
                for (int i = 0; i < 180; i++)
                {
                    player.position += Vector3.forward * 2f * GameHost.FrameTime;
                    game.Frames(1);
                }
                game.Frames(300);

                Assert.Equal(EntityComponentAIDogBrain.eMasterMode.FollowOwner, brain.masterMode);
                // Outdoors the dog keeps to its follow orbit (3 m) round the owner, stopping within its mover's range (1 m).
                Vector3 apart = game.Player.WorldPosition - dog.WorldPosition;
                apart.y = 0f;
                Assert.InRange(apart.magnitude, 2.5f, 4f);
                errors.AssertNone();
            }
        }

        /// <summary>An idle dog sits by itself only once it has gone 4 s without sitting; told to sit, it sits at once.</summary>
        [Theory]
        [InlineData(false, 180, false)]
        [InlineData(false, 300, true)]
        [InlineData(true, 30, true)]
        public void DogSitsWhenIdleLongEnoughOrWhenTold(bool toldToSit, int frames, bool sitting)
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase dog;
                EntityComponentAIDogBrain brain = PlaceDog(new Vector3(3f, 0f, 0f), out dog);
                if (toldToSit)
                {
                    AIScene.ControlBox("SitBox", dog, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                        AIScene.Command<EntityAICommandSetDogCommand>(c =>
                        {
                            c.command = EntityAICommandSetDogCommand.eCommand.SitAction;
                            c.sitCommand = EntityAICommandSetDogCommand.eSitCommand.MakeDogSit;
                        }));
                }

                game.Frames(frames);

                Assert.Equal(sitting, brain.IsSitting);
                errors.AssertNone();
            }
        }

        /// <summary>Told a bespoke performance whose animation is not found (the dog holds no animation collection), the
        /// dog reports it and ends the performance: its box goes on to the end.</summary>
        [Fact]
        public void ABespokePerformanceWithoutItsAnimationEndsAndTheBoxGoesOn()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase dog;
                PlaceDog(new Vector3(3f, 0f, 0f), out dog);
                AIControlBox box = AIScene.ControlBox("ShowBox", dog, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    AIScene.Command<EntityAICommandSetDogCommand>(c =>
                    {
                        c.command = EntityAICommandSetDogCommand.eCommand.BespokePerformance;
                        c.performance = EntityAICommandSetDogCommand.eBespokePerformance.BounceAround;
                    }));

                Assert.True(game.host.RunUntil(() => box.IsAIControlBoxFinished(), 60));
                errors.AssertNone();
            }
        }

        /// <summary>A HiveMind placed in the level registers with the game status's group monitor, which starts the
        /// one wanted (no zone) as the main hive mind.</summary>
        [Fact]
        public void APlacedHiveMindRegistersAndTakesControl()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                HiveMind hiveMind = new GameObject("HiveMind").AddComponent<HiveMind>();
                game.Frames(3);

                Assert.True(hiveMind.IsActive);
                errors.AssertNone();
            }
        }
    }
}
