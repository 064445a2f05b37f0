// Stalkers (EntityComponentAIStalkerBrain, its animator's lunge, freezing) and the procedural legs' gait.
using System.Collections.Generic;
using Brivatia;
using brivatia;
using Host;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class StalkerTests
    {
        /// <summary>A stalker as its prefab holds it: the stalker body, the mover and stalker animator, a line-of-sight cone
        /// at head height looking along the stalker's forward, and the AI manager with the navigation behaviours and the brain.
        /// The brain hunts the given target (its inspector's optional target) once told an attack style.</summary>
        static EntityComponentAIStalkerBrain PlaceStalker(Vector3 position, Object target, out EntityBase stalker)
        {
            EntityComponentAIStalkerBrain brain = null;
            stalker = AIScene.Entity<EntityBase>("Stalker", position, go =>
            {
                GameObject body = BootAssets.Child(go, "Body");
                BaseStalker stalkerBody = body.AddComponent<BaseStalker>();
                Animator animator = body.AddComponent<Animator>();
                EntityComponentRollingMover mover = AIScene.Part<EntityComponentRollingMover>(go);
                EntityComponentStalkerAnimator stalkerAnimator = AIScene.Part<EntityComponentStalkerAnimator>(go);
                stalkerAnimator.animator = animator;
                stalkerAnimator.stalker = stalkerBody;
                stalkerAnimator.mover = mover;
                GameObject eyes = BootAssets.Child(go, "LineOfSight");
                eyes.transform.localPosition = Vector3.up;
                LOSDetector los = eyes.AddComponent<LOSDetector>();
                los.beam = eyes.AddComponent<ShapeCone>();
                los.beam.beamAngle = 41.2f;
                los.beam.beamDistance = 50f;

                GameObject manager = AIScene.Part<EntityComponentAIManager>(go).gameObject;
                EntityComponentAINavigationInteractionBehaviours nav = AIScene.Part<EntityComponentAINavigationInteractionBehaviours>(manager);
                nav.simpleMover = mover;
                brain = AIScene.Part<EntityComponentAIStalkerBrain>(manager);
                brain.navigationInteractionBehaviours = nav;
                brain.stalkerAnimator = stalkerAnimator;
                brain.stalkerComponent = stalkerBody;
                brain.losDetector = los;
                brain.targetLOSOffsets = new List<Vector3> { Vector3.up };
                brain.optionalTarget = target;
            });
            return brain;
        }

        /// <summary>Something a stalker can attack: an entity with a stalker attack target.</summary>
        static EntityComponentStalkerAttackTarget PlaceVictim(Vector3 position, out EntityBase entity)
        {
            EntityComponentStalkerAttackTarget victim = null;
            entity = AIScene.Entity<EntityBase>("Victim", position, go => victim = AIScene.Part<EntityComponentStalkerAttackTarget>(go));
            return victim;
        }

        static EntityAICommand StalkerCommand(EntityAICommandSetStalkerCommand.eCommand command)
        {
            return AIScene.Command<EntityAICommandSetStalkerCommand>(c => c.command = command);
        }

        [Fact]
        public void StalkerToldToJumpAttackLungesAtTheTargetItSees()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityComponentStalkerAttackTarget victim = PlaceVictim(new Vector3(0f, 0f, 10f), out EntityBase victimEntity);
                EntityBase stalker;
                PlaceStalker(Vector3.zero, victimEntity.gameObject, out stalker);
                AIScene.ControlBox("HuntBox", stalker, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    StalkerCommand(EntityAICommandSetStalkerCommand.eCommand.UseShortRangeJumpAttack));

                game.Frames(60);

                Assert.True(victim.IsAttackInProgress);
                // The lunge ends attackEndDistance (4.6) short of the target, on the stalker's side of it.
                Assert.Equal(new Vector3(0f, 0f, 5.4f), stalker.WorldPosition, new VectorNear(0.01f));
                // The target has been turned to face its attacker.
                Assert.Equal(Vector3.back, victimEntity.transform.forward, new VectorNear(0.01f));
                errors.AssertNone();
            }
        }

        /// <summary>A stalker with no target of its own hunts the player, whose stalker attack target takes the lunge.</summary>
        [Fact]
        public void StalkerWithNoTargetOfItsOwnLungesAtThePlayer()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityBase stalker;
                PlaceStalker(game.Player.transform.position + new Vector3(0f, 0f, -10f), null, out stalker);
                AIScene.ControlBox("HuntBox", stalker, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    StalkerCommand(EntityAICommandSetStalkerCommand.eCommand.UseShortRangeJumpAttack));

                game.Frames(60);

                Assert.True(game.Player.GetEntityComponent<EntityComponentStalkerAttackTargetPlayer>().IsAttackInProgress);
                errors.AssertNone();
            }
        }

        /// <summary>No lunge at a target the stalker cannot see (behind it, outside its sight cone), nor at one it sees beyond
        /// its jump-attack range (14).</summary>
        [Theory]
        [InlineData(-10f)]
        [InlineData(20f)]
        public void NoLungeAtATargetOutOfSightOrOutOfRange(float targetZ)
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityComponentStalkerAttackTarget victim = PlaceVictim(new Vector3(0f, 0f, targetZ), out EntityBase victimEntity);
                EntityBase stalker;
                PlaceStalker(Vector3.zero, victimEntity.gameObject, out stalker);
                AIScene.ControlBox("HuntBox", stalker, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    StalkerCommand(EntityAICommandSetStalkerCommand.eCommand.UseShortRangeJumpAttack));

                game.Frames(60);

                Assert.False(victim.IsAttackInProgress);
                Assert.Equal(Vector3.zero, stalker.WorldPosition, new VectorNear(0.01f));
                errors.AssertNone();
            }
        }

        /// <summary>A frozen stalker does nothing, even with its target in sight; unfrozen, it attacks.</summary>
        [Fact]
        public void FrozenStalkerHoldsOffUntilUnfrozen()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                EntityComponentStalkerAttackTarget victim = PlaceVictim(new Vector3(0f, 0f, 10f), out EntityBase victimEntity);
                EntityBase stalker;
                EntityComponentAIStalkerBrain brain = PlaceStalker(Vector3.zero, victimEntity.gameObject, out stalker);
                AIScene.ControlBox("FreezeBox", stalker, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    StalkerCommand(EntityAICommandSetStalkerCommand.eCommand.Freeze),
                    StalkerCommand(EntityAICommandSetStalkerCommand.eCommand.UseShortRangeJumpAttack));

                game.Frames(60);
                Assert.True(brain.IsFrozen);
                Assert.True(brain.stalkerComponent.freeze);
                Assert.False(victim.IsAttackInProgress);

                AIScene.ControlBox("ThawBox", stalker, AIControlBox.TriggerType.OnEnable, AIControlBox.PreviousActionImpact.WaitUntilDone,
                    StalkerCommand(EntityAICommandSetStalkerCommand.eCommand.Unfreeze));
                game.Frames(60);
                Assert.False(brain.stalkerComponent.freeze);
                Assert.True(victim.IsAttackInProgress);
                errors.AssertNone();
            }
        }

        /// <summary>An entity moved by a surface snaker: the snaker lays out its segments one diameter apart along its
        /// forward, the head 1.5 diameters ahead, and the mover puts the entity at the head on its first update.</summary>
        [Fact]
        public void SurfaceSnakerMoverPutsTheEntityAtTheSnakersHead()
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                SurfaceSnaker snaker = null;
                EntityBase entity = AIScene.Entity<EntityBase>("Snaker", new Vector3(0f, 0f, 3f), go =>
                {
                    snaker = AIScene.Part<SurfaceSnaker>(go);
                    snaker.segmentsWanted = 4;
                    snaker.radius = 0.5f;
                    snaker.speedScale = 1f;
                    AIScene.Part<EntityComponentSurfaceSnakerMover>(go).surfaceHugger = snaker;
                });

                game.Frames(10);

                Assert.Equal(new Vector3(0f, 0f, 4.5f), snaker.Centre, new VectorNear(0.01f));
                Assert.Equal(new Vector3(0f, 0f, 4.5f), entity.WorldPosition, new VectorNear(0.01f));
                errors.AssertNone();
            }
        }

        /// <summary>The stalker's legs step by distance while it moves slower than half its second gait's speed, and in rhythm
        /// when faster.</summary>
        [Theory]
        [InlineData(0.5f, StalkerLegMode.Distance)]
        [InlineData(3f, StalkerLegMode.Rhythm)]
        public void LegsStepByDistanceWhenSlowAndInRhythmWhenFast(float speed, StalkerLegMode expected)
        {
            using (BootedGame game = new BootedGame())
            using (LoggedExceptions errors = new LoggedExceptions())
            {
                StalkerLegs2 legs = null;
                GameObject body = AIScene.Place("StalkerLegs", Vector3.zero, go =>
                {
                    go.AddComponent<SmoothVelocity>();
                    legs = go.AddComponent<StalkerLegs2>();
                    legs.cycles = new[]
                    {
                        new StalkerLegCycle { speed = 1f, cycleDuration = 1f, liftPeriod = 0.5f },
                        new StalkerLegCycle { speed = 4f, cycleDuration = 0.5f, liftPeriod = 0.5f },
                    };
                });

                for (int i = 0; i < 60; i++)
                {
                    body.transform.position += Vector3.forward * speed * GameHost.FrameTime;
                    game.Frames(1);
                }

                Assert.Equal(expected, legs.mode);
                errors.AssertNone();
            }
        }
    }
}
