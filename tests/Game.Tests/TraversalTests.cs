// Traversal moves (a ladder zone mounted with the action button, a frozen sediment wall climbed, teleport zones) on
// the player character.
using System.Reflection;
using Brivatia;
using brivatia;
using UnityEngine;
using Xunit;
using Action = brivatia.StateDrivenCharacterBase.eHighLevelAction;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class TraversalTests
    {
        static StateDrivenCharacterBase Character
        {
            get { return AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase; }
        }

        /// <summary>A ladder as a level places it: a "ladder_zone" box in front of the ladder, facing along +z, whose
        /// height is the ladder's.</summary>
        static ShapeCuboid PlaceLadder(Vector3 centre, float yaw)
        {
            GameObject go = new GameObject("Ladder");
            go.SetActive(false);
            go.transform.position = centre;
            go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            go.transform.localScale = new Vector3(1f, 4f, 2f);
            ShapeCuboid shape = go.AddComponent<ShapeCuboid>();
            shape.tags.Add("ladder_zone");
            go.SetActive(true);
            return shape;
        }

        [Fact]
        public void TheActionButtonInALadderZoneMountsTheLadderAndPlacesThePlayerOnIt()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentLadderClimber climber = game.Player.GetEntityComponent<EntityComponentLadderClimber>();
                ShapeCuboid ladder = PlaceLadder(new Vector3(0f, 2f, 0.5f), 0f);
                game.Frames(2);
                Assert.False(climber.IsClimbing);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Assert.True(climber.IsClimbing);
                Assert.Equal(Action.ClimbingLadder, Character.CurrentHighLevelAction);
                Animator animator = Character.animator;
                Assert.True(animator.GetBool(climber.animTriggerLadderActionStart));
                Assert.Equal(climber.animContextMountBottom, animator.GetInteger(climber.animContextIntLadderMount));
                Assert.True(animator.GetBool("trigger_OnFoot_end"));
                Assert.True(animator.GetBool("trigger_ClimbingLadder_start"));

                game.Frames(15);
                Vector3 onLadder = EntityComponentLadderClimber.CalcIdealUserBasePosition(ladder, climber.distanceFromZoneFrontWhenOnLadder);
                Assert.Equal(onLadder.z, game.Player.WorldPosition.z, 3);
                Assert.Equal(1f, game.Player.WorldPosition.y, 3);
            }
        }

        /// <summary>Climbing a ladder holds the player's path following off; once the climb ends (here the ladder zone is
        /// switched off under the climbing player) it is on again.</summary>
        [Fact]
        public void PathFollowingIsOnAgainOnceALadderClimbEnds()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentLadderClimber climber = game.Player.GetEntityComponent<EntityComponentLadderClimber>();
                ShapeCuboid ladder = PlaceLadder(new Vector3(0f, 2f, 0.5f), 0f);
                game.Frames(2);
                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Input.SetKey(KeyCode.LeftControl, false);
                Assert.True(climber.IsClimbing);
                Assert.Equal(1, Character.pathFollower.disablePathFollowing);

                ladder.enabled = false;
                game.Frames(60);
                Assert.False(climber.IsClimbing);
                Assert.Equal(0, Character.pathFollower.disablePathFollowing);
            }
        }

        /// <summary>A swimming zone around the player gives the swimmer a water surface; once the zone is gone (the
        /// player has left the water) there is no surface any more, though the sticky-cube wall's manager is there, and
        /// the player is on foot, not swimming in the air.</summary>
        [Fact]
        public void LeavingASwimmingZoneLeavesNoWaterSurface()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("Pool");
                go.SetActive(false);
                go.transform.position = new Vector3(0f, 1f, 0f);
                go.transform.localScale = new Vector3(4f, 4f, 4f);
                go.AddComponent<ShapeCuboid>().tags.Add("simple_swimming_zone");
                go.SetActive(true);
                game.Frames(3);
                Assert.True(Character.fluidSwimmer.IsFluidSurfaceValid(out float _, out float _));

                go.SetActive(false);
                game.Frames(3);
                Assert.False(Character.fluidSwimmer.IsFluidSurfaceValid(out float _, out float _));
                Assert.Equal(Action.OnFoot, Character.CurrentHighLevelAction);
            }
        }

        /// <summary>A wall of sediment (a puddle stood upright, facing the player) that a lamp freezes: the action button
        /// beside it starts the sediment climb, which warps the player to the climber's offset from the wall.</summary>
        [Fact]
        public void TheActionButtonBesideAFrozenSedimentWallStartsASedimentClimb()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentSedimentClimber climber = game.Player.GetEntityComponent<EntityComponentSedimentClimber>();
                SedimentPuddle wall = SedimentTests.Puddle(new Vector3(0f, 1f, 0.9f), 0.5f);
                wall.transform.rotation = Quaternion.Euler(-90f, 0f, 0f);
                SedimentTests.Lamp(new Vector3(0f, 1f, 1.5f), EnvironmentalSedimentSystem.Action.Freeze);
                game.Frames(3);
                Assert.False(climber.IsClimbing);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(3);
                Assert.True(climber.IsClimbing);
                Assert.Equal(Action.ClimbingLadder, Character.CurrentHighLevelAction);

                game.Frames(15);
                Assert.True(climber.IsClimbing);
                Assert.Equal(0.3f, game.Player.WorldPosition.z, 3);
            }
        }

        [Theory]
        [InlineData(0f, false)]
        [InlineData(180f, true)]
        public void TheLadderIsMountedOnlyWithTheButtonAndWhileFacingIt(float ladderYaw, bool button)
        {
            using (BootedGame game = new BootedGame())
            {
                PlaceLadder(new Vector3(0f, 2f, 0.5f), ladderYaw);
                Input.SetKey(KeyCode.LeftControl, button);
                game.Frames(10);

                Assert.False(game.Player.GetEntityComponent<EntityComponentLadderClimber>().IsClimbing);
                Assert.Equal(Action.OnFoot, Character.CurrentHighLevelAction);
                Assert.Equal(0f, game.Player.WorldPosition.z, 3);
            }
        }

        [Theory]
        [InlineData(0f, true)]
        [InlineData(180f, false)]
        public void ATeleportZoneSendsOnlyAPlayerFacingAlongIt(float playerYaw, bool teleported)
        {
            using (BootedGame game = new BootedGame())
            {
                game.Player.MoveToNewRotation(Quaternion.Euler(0f, playerYaw, 0f));
                GameObject destination = new GameObject("Destination");
                destination.transform.position = new Vector3(10f, 1f, 20f);

                GameObject go = new GameObject("TeleportZone");
                go.SetActive(false);
                go.transform.position = game.Player.WorldPosition;
                go.transform.localScale = new Vector3(2f, 2f, 2f);
                ShapeCollection shapes = go.AddComponent<ShapeCollection>();
                shapes.shapes = new System.Collections.Generic.List<ShapePrimitive> { go.AddComponent<ShapeCuboid>() };
                ZoneBase zone = go.AddComponent<ZoneBase>();
                TeleportZone teleport = go.AddComponent<TeleportZone>();
                SetSerialized(teleport, "zone", zone);
                SetSerialized(teleport, "destination", destination.transform);
                go.SetActive(true);
                game.Frames(2);

                Vector3 expected = teleported ? destination.transform.position : Vector3.up;
                Assert.Equal(expected, game.Player.WorldPosition);
            }
        }

        /// <summary>A flyer placed before its flight guide's scene has one starts steering once the guide is there:
        /// its travel direction follows the guide's path.</summary>
        [Fact]
        public void AFlyerPlacedBeforeItsFlightGuideFollowsTheGuideOnceItIsThere()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject flyer = Level.Object("Spectre", new Vector3(0f, 5f, 20f));
                flyer.AddComponent<CharacterController>();
                EntityBase entity = flyer.AddComponent<EntityBase>();
                entity.useDebugDialog = false;
                EntityComponentFlyMovement fly = Level.Object("EntityComponentFlyMovement", Vector3.zero, flyer).AddComponent<EntityComponentFlyMovement>();
                Level.Wake(entity);
                game.Frames(3);

                GameObject guide = Level.Object("FlightGuide", new Vector3(0f, 5f, 20f));
                guide.AddComponent<ShapeCuboid>();
                guide.AddComponent<FlightGuide>().m_FlightGuideAnimator = guide.AddComponent<Animator>();
                guide.SetActive(true);
                for (int i = 1; i <= 3; i++)
                {
                    guide.transform.position = new Vector3(i, 5f, 20f);
                    game.Frames(1);
                }

                Assert.Equal(Vector3.right, fly.m_TravelDir);
            }
        }

        /// <summary>A private [SerializeField] as the inspector sets it.</summary>
        static void SetSerialized(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }
    }
}
