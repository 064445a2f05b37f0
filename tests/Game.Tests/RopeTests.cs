// Ropes (RuntimeRopeCreator, JSObiDefinition, JSObiAttachPoint, JSObiNodeDetails, JSObiBreakableAttachPoint,
// JSObiItemShapeTriggered, JSObiManager) on the Obi stand-in.
using brivatia;
using Obi;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Player loop")]
    public class RopeTests
    {
        /// <summary>A rope creator as a level holds it: a definition asset, attach points A and B as children at
        /// `a` and `b` (B left out when `b` is null), spawning as soon as it can.</summary>
        static RuntimeRopeCreator RopeCreator(string name, Vector3 a, Vector3? b)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            RuntimeRopeCreator creator = go.AddComponent<RuntimeRopeCreator>();
            creator.definition = ScriptableObject.CreateInstance<JSObiDefinition>();
            creator.spawnStyle = RuntimeRopeCreator.eSpawnStyle.SpawnImmediately;
            AttachPoint(go, "AttachA", a);
            if (b.HasValue)
            {
                AttachPoint(go, "AttachB", b.Value);
            }
            go.SetActive(true);
            return creator;
        }

        static void AttachPoint(GameObject parent, string name, Vector3 position)
        {
            GameObject point = new GameObject(name);
            point.transform.SetParent(parent.transform, false);
            point.transform.position = position;
            point.AddComponent<JSObiAttachPoint>();
        }

        static ObiRope RopeOf(RuntimeRopeCreator creator)
        {
            return creator.GetComponentInChildren<ObiRope>();
        }

        [Fact]
        public void ACreatorBuildsARopeBetweenItsAttachPoints()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 start = game.Player.transform.position + new Vector3(0f, 3f, 0f);
                RuntimeRopeCreator creator = RopeCreator("Rope_Well", start, start + new Vector3(4f, 0f, 0f));
                game.Frames(3);

                ObiRope rope = RopeOf(creator);
                Assert.NotNull(rope);
                Assert.False(creator.enabled);
                Assert.InRange(rope.restLength, 3.9f, 4.1f);
                Assert.Equal(2, rope.GetComponents<ObiParticleAttachment>().Length);
                JSObiItemShapeTriggered item = creator.GetComponent<JSObiItemShapeTriggered>();
                Assert.Same(rope.solver, item.obiSolver);
            }
        }

        /// <summary>A locked path node gets a breakable attachment: it pulls free once the rope stays stretched by
        /// at least a metre over its pull period, and not while the stretch is less.</summary>
        [Theory]
        [InlineData(1f, true)]
        [InlineData(3.5f, false)]
        public void ALockedNodeBreaksFreeWhenTheRopeStaysStretched(float reeledRestLength, bool breaks)
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 start = game.Player.transform.position + new Vector3(0f, 3f, 0f);
                GameObject node = new GameObject("node_locked");
                node.transform.position = start + new Vector3(2f, 0f, 0f);
                node.AddComponent<JSObiNodeDetails>().pullPeriod = 0.25f;
                RuntimeRopeCreator creator = RopeCreator("Rope_Snag", start, start + new Vector3(4f, 0f, 0f));
                creator.optionalPathPoints.Add(node.transform);
                game.Frames(3);

                ObiRope rope = RopeOf(creator);
                JSObiBreakableAttachPoint breakable = creator.GetComponent<JSObiBreakableAttachPoint>();
                ObiParticleAttachment nodeAttachment = (ObiParticleAttachment)breakable.componentsToDisableOnBreak[0];
                game.Frames(30);
                Assert.False(breakable.HasBroken());

                rope.gameObject.AddComponent<ObiRopeCursor>().ChangeLength(reeledRestLength);
                game.Frames(30);

                Assert.Equal(breaks, breakable.HasBroken());
                Assert.Equal(!breaks, nodeAttachment.enabled);
            }
        }

        /// <summary>A rope with an active zone simulates (solver on, its bodies dynamic) only while the player is in
        /// the zone; elsewhere it is switched off and its bodies held kinematic.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ARopeWithAnActiveZoneRunsOnlyWhileThePlayerIsInIt(bool playerInZone)
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 player = game.Player.transform.position;
                GameObject zoneObject = new GameObject("RopeZone");
                zoneObject.SetActive(false);
                zoneObject.transform.position = player + (playerInZone ? Vector3.zero : new Vector3(40f, 0f, 0f));
                zoneObject.transform.localScale = new Vector3(5f, 5f, 5f);
                zoneObject.AddComponent<ShapeCollection>().shapes.Add(zoneObject.AddComponent<ShapeSphere>());
                ZoneBase zone = zoneObject.AddComponent<ZoneBase>();
                zoneObject.SetActive(true);

                Rigidbody bucket = new GameObject("Bucket").AddComponent<Rigidbody>();
                RuntimeRopeCreator creator = RopeCreator("Rope_Bucket", player + Vector3.up * 4f, player + Vector3.up);
                creator.optionalActiveZone = zone;
                creator.enableWithWake.Add(bucket);
                game.Frames(90);

                ObiRope rope = RopeOf(creator);
                Assert.Equal(playerInZone, rope.solver.enabled);
                Assert.Equal(!playerInZone, bucket.isKinematic);
            }
        }

        /// <summary>A creator missing an attach point retries, then gives up and frees its turn: the next creator
        /// builds its rope.</summary>
        [Fact]
        public void ACreatorMissingAnAttachPointGivesUpAndLetsTheNextBuild()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 start = game.Player.transform.position + new Vector3(0f, 3f, 0f);
                RuntimeRopeCreator broken = RopeCreator("Rope_Broken", start, null);
                game.Frames(2);
                RuntimeRopeCreator next = RopeCreator("Rope_Next", start, start + Vector3.right * 2f);
                game.Frames(10);
                Assert.Null(RopeOf(next));

                game.Frames(120);
                Assert.Null(RopeOf(broken));
                Assert.NotNull(RopeOf(next));
            }
        }
    }
}
