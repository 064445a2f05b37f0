// Player locomotion and on-foot states (stick + zone tags -> the state-driven character's facing, speed intent, crouch/crawl action, animator variables).
using brivatia;
using UnityEngine;
using Xunit;
using Action = brivatia.StateDrivenCharacterBase.eHighLevelAction;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class PlayerLocomotionTests
    {
        static StateDrivenCharacterBase Character
        {
            get { return AppManagerSomerville.Helper_PlayerStateDrivenCharacterBase; }
        }

        static StateDrivenCharacterAnimatorVars Vars
        {
            // This is read fresh every time because the current state changes as the character
            // moves.
            get { return Character.currentState.animatorVars; }
        }

        /// <summary>A zone as a level places it: a sphere shape of the given tag around the player.</summary>
        internal static ShapeSphere PlaceZone(string tag, Vector3 centre, float radius)
        {
            GameObject go = new GameObject(tag);
            go.SetActive(false);
            go.transform.position = centre;
            // The radius is applied as the uniform scale.
            go.transform.localScale = Vector3.one * radius;
            // The object is inactive until the tag is added, so the shape wakes already tagged.
            ShapeSphere shape = go.AddComponent<ShapeSphere>();
            shape.tags.Add(tag);
            go.SetActive(true);
            return shape;
        }

        [Fact]
        public void HoldingRightTurnsTheCharacterToFaceRightAndItIntendsToMoveUntilReleased()
        {
            using (BootedGame game = new BootedGame())
            {
                // The character starts facing yaw 0. D turns it to 90, and it keeps that facing
                // after release.
                Assert.Equal(0f, game.Player.WorldRotation.eulerAngles.y, 1);
                Input.SetKey(KeyCode.D, true);
                game.Frames(40);

                Assert.Equal(Action.OnFoot, Character.CurrentHighLevelAction);
                Assert.Equal(90f, game.Player.WorldRotation.eulerAngles.y, 1);
                Assert.True(Vars.intend_run);
                Assert.True(Vars.forward_intent > 1f);
                Assert.True(Vars.forward_speed > 1f);
                Animator animator = game.Player.SpawnedAnimatorInstance;
                Assert.True(animator.GetBool("intend_run"));
                Assert.True(animator.GetFloat("forward_intent") > 1f);

                Input.SetKey(KeyCode.D, false);
                game.Frames(60);
                Assert.True(Vars.intend_idle);
                Assert.Equal(0f, Vars.forward_intent);
                Assert.Equal(90f, game.Player.WorldRotation.eulerAngles.y, 1);
            }
        }

        /// <summary>
        /// 0.3 is idle, 0.6 is walk and full deflection is run.
        /// </summary>
        [Theory]
        [InlineData(0.3f, false, false)]
        [InlineData(0.6f, true, false)]
        [InlineData(1f, false, true)]
        public void StickDeflectionPicksIdleWalkOrRun(float stick, bool walk, bool run)
        {
            using (BootedGame game = new BootedGame())
            {
                Input.SetAxis("Vertical", stick);
                game.Frames(10);

                Assert.Equal(walk, Vars.intend_walk);
                Assert.Equal(run, Vars.intend_run);
                Assert.Equal(!walk && !run, Vars.intend_idle);
            }
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("set_env_inside", false)]
        [InlineData("no_running_zone", false)]
        public void RunningNeedsTheOutsideOrTheRightToRunIndoorsAndNoNoRunningZone(string zone, bool runs)
        {
            using (BootedGame game = new BootedGame())
            {
                if (zone != null)
                {
                    PlaceZone(zone, game.Player.WorldPosition, 2f);
                }
                Input.SetKey(KeyCode.W, true);
                game.Frames(30);

                Assert.Equal(runs, Vars.intend_run);
                Assert.Equal(!runs, Vars.intend_walk);
                // The forward intent passes the enforced walking limit only when running.
                Assert.Equal(runs, Vars.forward_intent > Character.limitInputWhenWalkingEnforced);
            }
        }

        [Fact]
        public void ACrawlOnlyZoneMakesTheCharacterCrawlAndLeavingItStandsItBackUp()
        {
            using (BootedGame game = new BootedGame())
            {
                ShapeSphere zone = PlaceZone("crawl_only_zone", game.Player.WorldPosition, 2f);
                game.Frames(60);
                Assert.Equal(Action.Crawling, Character.CurrentHighLevelAction);
                Assert.True(Character.crawlingOnlyAllowed);
                // Inside the zone the character is fully crouched.
                Assert.Equal(1f, Vars.crouch_amount, 2);

                // Deactivating the zone stands in for the player leaving it.
                zone.gameObject.SetActive(false);
                game.Frames(60);
                Assert.Equal(Action.OnFoot, Character.CurrentHighLevelAction);
                // On leaving, even the right to crawl is cleared, not just the crawl-only rule.
                Assert.False(Character.crawlingAllowed);
                Assert.Equal(0f, Vars.crouch_amount, 2);
            }
        }

        /// <summary>Deep in a speed override zone (a thin cuboid the player stands a metre above the middle of) the
        /// zone's exit speed holds, as a fraction of the run speed: 1.5 of 3.5, a slow-down, not a 1.5 times speed-up.</summary>
        [Fact]
        public void DeepInASpeedOverrideZoneTheExitSpeedSlowsTheCharacter()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 centre = game.Player.WorldPosition - Vector3.up;
                ZoneBase zone = Level.Zone("SlowZone", centre, new Vector3(4f, 4f, 0.5f));
                zone.GetComponentInChildren<ShapeCuboid>(true).tags.Add("speed_override_zone");
                SpeedOverrideZone slow = zone.gameObject.AddComponent<SpeedOverrideZone>();
                slow.enterTargetSpeed = 1.5f;
                slow.exitTargetSpeed = 1.5f;
                // The zone is woken only after its tag and override component are in place.
                Level.Wake(zone);
                game.Frames(10);

                // 1.5 / 3.5 = 0.429, the same for run and walk.
                Assert.Equal(1.5f / 3.5f, Character.userdefRunSpeedMultiplier, 3);
                Assert.Equal(1.5f / 3.5f, Character.userdefWalkSpeedMultiplier, 3);
            }
        }

        /// <summary>Near a restricted side of a movement restriction zone, inside its slow distance, the run speed is
        /// blended down from run to walk: the side 0.75 m across and 1 m below the player's position is 1.25 m away, half
        /// of a 2.5 m slow distance, which gives a run of 1.2 + 2.3 x 0.5 of 3.5.</summary>
        [Fact]
        public void NearingARestrictedSideOfAMovementZoneSlowsTheRunTowardsAWalk()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = Level.Object("PathZone", game.Player.WorldPosition - new Vector3(0.75f, 0f, 0f));
                go.transform.localScale = Vector3.one * 3f;
                go.AddComponent<ShapeCuboid>();
                // A 1.25 m gap to the side is half of this 2.5 m slow distance.
                go.AddComponent<RestrictMovementToZone>().m_SlowPlayerDistance = 2.5f;
                Level.Wake(go.transform);
                game.Frames(10);

                // (1.2 + 1.15) / 3.5 = 0.671.
                Assert.Equal((1.2f + 2.3f * 0.5f) / 3.5f, Character.userdefRunSpeedMultiplier, 3);
            }
        }

        [Fact]
        public void WithoutTheRightToMoveAroundTheStickNeitherTurnsNorSpeedsTheCharacter()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("SetAction[MoveAround]:Disabled");
                SetPlayerActionsAllowed set = go.AddComponent<SetPlayerActionsAllowed>();
                set.action = PlayerStatus.ePlayerAction.MoveAround;
                set.isAllowed = false;
                Input.SetKey(KeyCode.D, true);
                game.Frames(30);

                Assert.False(Character.IsMovingAroundAllowed());
                // The held D key does not turn the character; it stays at yaw 0.
                Assert.Equal(0f, game.Player.WorldRotation.eulerAngles.y, 1);
                Assert.True(Vars.intend_idle);
                Assert.Equal(0f, Vars.forward_intent);
            }
        }

        /// <summary>A setter that reverses its action when disabled keeps it set after disabling itself once done.</summary>
        [Fact]
        public void ASetterThatReversesOnDisableKeepsItsActionAfterItIsDone()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("SetAction[MoveAround]:Disabled");
                SetPlayerActionsAllowed set = go.AddComponent<SetPlayerActionsAllowed>();
                set.action = PlayerStatus.ePlayerAction.MoveAround;
                set.isAllowed = false;
                set.inverseOnDisable = true;
                Input.SetKey(KeyCode.D, true);
                game.Frames(30);

                // The setter disabled itself once done. Even with inverseOnDisable set, moving
                // around stays disallowed.
                Assert.False(set.enabled);
                Assert.False(Character.IsMovingAroundAllowed());
                Assert.Equal(0f, Vars.forward_intent);
            }
        }
    }
}
