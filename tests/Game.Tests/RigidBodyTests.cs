// Rigid-body and transform helpers (RigidBodyManager, RigidBodyBase, DirectionalForce, FollowObject).
using System.Reflection;
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class RigidBodyTests
    {
        /// <summary>The game session's rigid-body manager, on the game-status object as the session prefab holds it.</summary>
        static RigidBodyManager Manager()
        {
            return AppManagerSomerville.singleton.gameStatus.rigidBodyManager;
        }

        /// <summary>A physics prop of the level: a rigid body of mass 2 with the game's RigidBodyBase.</summary>
        static Rigidbody Prop(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.mass = 2f;
            go.AddComponent<RigidBodyBase>();
            go.SetActive(true);
            return body;
        }

        static DirectionalForce Blast(Vector3 position, Vector3 forward, float force, float radius)
        {
            GameObject go = new GameObject("DirectionalForce");
            go.SetActive(false);
            go.transform.position = position;
            go.transform.rotation = Quaternion.LookRotation(forward);
            DirectionalForce blast = go.AddComponent<DirectionalForce>();
            blast.explosionForce = force;
            blast.explosionRadius = radius;
            go.SetActive(true);
            return blast;
        }

        static void AssertNear(Vector3 expected, Vector3 actual)
        {
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void ADirectionalForcePushesTheRegisteredPropsAlongItsForward()
        {
            using (BootedGame game = new BootedGame())
            {
                Manager();
                Vector3 origin = game.Player.transform.position + new Vector3(0f, 0f, 10f);
                Rigidbody crate = Prop("Crate", origin + new Vector3(1f, 0f, 0f));
                game.Frames(2);

                Blast(origin, Vector3.right, 600f, 3f);
                game.Frames(1);

                AssertNear(Vector3.right * (600f * Time.fixedDeltaTime / 2f), crate.velocity);
            }
        }

        /// <summary>A prop beyond the force's range is not pushed; a range of 0 reaches every prop.</summary>
        [Theory]
        [InlineData(3f, 4f, false)]
        [InlineData(0f, 50f, true)]
        public void ADirectionalForceSkipsPropsBeyondItsRangeUnlessTheRangeIsZero(float range, float distance, bool pushed)
        {
            using (BootedGame game = new BootedGame())
            {
                Manager();
                Vector3 origin = game.Player.transform.position + new Vector3(0f, 0f, 10f);
                Rigidbody crate = Prop("Crate", origin + new Vector3(0f, 0f, distance));
                game.Frames(2);

                Blast(origin, Vector3.up, 600f, range);
                game.Frames(1);

                Assert.Equal(pushed, crate.velocity.y > 0f);
            }
        }

        /// <summary>A prop leaves the manager while its RigidBodyBase is disabled and joins again once re-enabled;
        /// an explosion pushes only what the manager holds, away from its centre, falling off with distance.</summary>
        [Fact]
        public void AnExplosionPushesOnlyPropsTheManagerHolds()
        {
            using (BootedGame game = new BootedGame())
            {
                RigidBodyManager manager = Manager();
                Vector3 origin = game.Player.transform.position + new Vector3(0f, 0f, 10f);
                Rigidbody barrel = Prop("Barrel", origin + new Vector3(2f, 0f, 0f));
                game.Frames(2);
                RigidBodyBase registration = barrel.GetComponent<RigidBodyBase>();

                registration.enabled = false;
                manager.AddExplosionForce(400f, origin, 4f);
                Assert.Equal(Vector3.zero, barrel.velocity);

                registration.enabled = true;
                game.Frames(1);
                manager.AddExplosionForce(400f, origin, 4f);
                AssertNear(Vector3.right * (400f * 0.5f * Time.fixedDeltaTime / 2f), barrel.velocity);
            }
        }

        /// <summary>FollowObject copies only the axes it follows (plus their offsets) from its target.</summary>
        [Fact]
        public void AFollowerTracksItsTargetOnlyOnTheChosenAxes()
        {
            using (BootedGame game = new BootedGame())
            {
                Transform target = new GameObject("Boat").transform;
                target.position = new Vector3(4f, 2f, 6f);
                GameObject go = new GameObject("BoatShadow");
                go.SetActive(false);
                go.transform.position = new Vector3(0f, -1f, 0f);
                FollowObject follower = go.AddComponent<FollowObject>();
                Inspector(follower, "target", target);
                Inspector(follower, "followX", true);
                Inspector(follower, "offsetX", 0.5f);
                Inspector(follower, "followZ", true);
                Inspector(follower, "offsetZ", -1f);
                Inspector(follower, "offsetY", 10f);
                go.SetActive(true);
                game.Frames(1);
                AssertNear(new Vector3(4.5f, -1f, 5f), go.transform.position);

                target.position = new Vector3(-3f, 7f, 1f);
                game.Frames(1);
                AssertNear(new Vector3(-2.5f, -1f, 0f), go.transform.position);
            }
        }

        /// <summary>AveragePosition leaves its object where it is while none of its targets is in the level.</summary>
        [Fact]
        public void AnAverageOfTargetsNoneOfWhichIsInTheLevelKeepsItsPosition()
        {
            using (BootedGame game = new BootedGame())
            {
                GameObject go = new GameObject("BoatCamTarget");
                go.SetActive(false);
                go.transform.position = new Vector3(3f, 1f, 2f);
                AveragePosition average = go.AddComponent<AveragePosition>();
                Inspector(average, "targetObjects", new Object[] { PrefabAssets.Create("BoatTag").AddComponent<AssetTagID>() });
                go.SetActive(true);
                game.Frames(2);

                AssertNear(new Vector3(3f, 1f, 2f), go.transform.position);
            }
        }

        /// <summary>Sets a script's serialized field, as the inspector does.</summary>
        static void Inspector(object script, string field, object value)
        {
            script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(script, value);
        }

        /// <summary>PauseRigidbody makes its bodies kinematic while the pause menu holds the game, and lets them
        /// move again on Resume.</summary>
        [Fact]
        public void PausingTheGameMakesThePausedBodiesKinematicUntilItResumes()
        {
            using (BootedGame game = new BootedGame())
            {
                Assert.True(game.host.RunUntil(() => AppManagerSomerville.singleton.screenFadeManager.IsCompletelyFadedIn(), 300));
                Rigidbody plane = Prop("PlaneDemo", game.Player.transform.position + new Vector3(0f, 0f, 10f));
                plane.gameObject.AddComponent<PauseRigidbody>().bodiesToPause = new[] { plane };
                game.Frames(2);
                Assert.False(plane.isKinematic);

                Input.SetKey(KeyCode.Escape, true);
                game.Frames(1);
                Input.SetKey(KeyCode.Escape, false);
                game.Frames(20);
                Assert.True(AppManagerSomerville.singleton.IsGamePlayPaused);
                Assert.True(plane.isKinematic);

                Input.SetKey(KeyCode.LeftControl, true);
                game.Frames(1);
                Input.SetKey(KeyCode.LeftControl, false);
                game.Frames(20);
                Assert.False(AppManagerSomerville.singleton.IsGamePlayPaused);
                Assert.False(plane.isKinematic);
            }
        }
    }
}
