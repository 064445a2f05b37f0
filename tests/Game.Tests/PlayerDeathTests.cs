// Player death, damage and revival (damage or a kill -> dead player -> fade -> restart from the reload point).
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class PlayerDeathTests
    {
        /// <summary>
        /// This is read through the singleton every time because a restart replaces gameStatus. A
        /// kept reference would point at the dead player's status.
        /// </summary>
        static PlayerStatus Status
        {
            get { return AppManagerSomerville.singleton.gameStatus.currentPlayerStatus; }
        }

        /// <summary>A damage setter as a level places it; it acts once when the game is ready.</summary>
        static void PlaceDamage(SetPlayerDamage.eAction action)
        {
            new GameObject("SetPlayerDamage " + action).AddComponent<SetPlayerDamage>().action = action;
        }

        [Fact]
        public void AKilledPlayerRestartsTheGameFromTheReloadPointWithANewLife()
        {
            using (BootedGame game = new BootedGame())
            {
                // A restart is detected by gameStatus becoming a different object from this one.
                MasterGameStatus first = AppManagerSomerville.singleton.gameStatus;
                PlaceDamage(SetPlayerDamage.eAction.KillPlayer);
                game.Frames(2);
                Assert.True(first.currentPlayerStatus.HasMainPlayerDied());

                // This waits up to 600 frames for the fade, the reload and the new player to be
                // ready.
                Assert.True(game.host.RunUntil(() => AppManagerSomerville.singleton.gameStatus != first && AppManagerSomerville.IsGameAndMainPlayerReady, 600));
                Assert.Equal(Host.BootAssets.StartReloadPoint, AppManagerSomerville.singleton.ReloadPointGameStartedFrom);
                Assert.False(Status.HasMainPlayerDied());
                Assert.Equal(0f, Status.playerDamageCurrentLevel);
                Assert.True(Status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));
            }
        }

        /// <summary>
        /// Two hits survive and a third kills. Drowning kills with no hits at all.
        /// </summary>
        [Theory]
        [InlineData(2, false, false)]
        [InlineData(3, false, true)]
        [InlineData(0, true, true)]
        public void OnlyDamageAtTheLimitOrDrowningKillsAndRestarts(int hits, bool drowned, bool dies)
        {
            using (BootedGame game = new BootedGame())
            {
                MasterGameStatus first = AppManagerSomerville.singleton.gameStatus;
                for (int i = 0; i < hits; i++)
                {
                    // Each setter placed adds one hit when it acts, so the damage level equals the
                    // hit count.
                    PlaceDamage(SetPlayerDamage.eAction.ApplyHitDamage);
                }
                // Drowning is set on the status directly, before the frames that apply the hits.
                Status.playerHasDrowned = drowned;
                game.Frames(2);

                Assert.Equal(hits, (int)first.currentPlayerStatus.playerDamageCurrentLevel);
                Assert.Equal(dies, first.currentPlayerStatus.HasMainPlayerDied());
                // These frames give a dead player time to restart. A surviving player keeps the
                // first gameStatus.
                game.Frames(120);
                Assert.Equal(dies, AppManagerSomerville.singleton.gameStatus != first);
            }
        }

        [Fact]
        public void AnAnimatedDeathBlocksThePlayerAtOnceAndKillsOnlyWhenItsDeathEventFires()
        {
            using (BootedGame game = new BootedGame())
            {
                Assert.True(Status.DelayPlayerDeathViaAnimationTrigger(PlayerStatus.ePlayerDeathAnimation.Stalker, false, Vector3.zero));
                // A second animated death while one is pending is refused.
                Assert.False(Status.DelayPlayerDeathViaAnimationTrigger(PlayerStatus.ePlayerDeathAnimation.HitByCar, false, Vector3.zero));
                Assert.True(Status.PlayerDeathHasBeenTriggered);
                Assert.False(Status.IsActionAllowed(PlayerStatus.ePlayerAction.PlayerInput));
                Assert.False(Status.IsActionAllowed(PlayerStatus.ePlayerAction.MoveAround));

                // Time alone never kills; the death waits for the animation's event.
                game.Frames(60);
                Assert.False(Status.HasMainPlayerDied());

                // The death animation's event, as an animation event raises it.
                EventManager.FireEvent(null, Status.deathEventName);
                Assert.True(Status.HasMainPlayerDied());
                Assert.Equal(MasterGameStatus.eSpecialState.PlayerKilledFadeOut, AppManagerSomerville.singleton.gameStatus.InSpecialState);
            }
        }

        /// <summary>A hazard straight ahead of the player, at any height, gives the death animation a front impact
        /// of 0 and no side impact: the direction is measured on the ground plane.</summary>
        [Fact]
        public void AnAnimatedDeathFromAheadGivesAFrontImpactOfZero()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityPlayer player = game.Player;
                Vector3 hazard = player.WorldPosition + player.transform.forward * 2f;
                Assert.True(Status.DelayPlayerDeathViaAnimationTrigger(PlayerStatus.ePlayerDeathAnimation.Stalker, true, hazard));

                Animator animator = player.SpawnedAnimatorInstance;
                // Both impacts are compared to 3 decimal places.
                Assert.Equal(0f, animator.GetFloat("impact_front"), 3);
                Assert.Equal(0f, animator.GetFloat("impact_side"), 3);
            }
        }
    }
}
