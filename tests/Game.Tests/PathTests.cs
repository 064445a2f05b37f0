// Paths, splines, navigation and simple movers (PathBase, PathManager, PathNode, SplineBase, RestrictToPath,
// SimpleMoverWayPoints, SphereGrid, SphereNode, SphereAgent, SpherePathFinding).
using brivatia;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Runs serially with the other tests that share the game's player loop.
    /// </summary>
    [Collection("Player loop")]
    public class PathTests
    {
        /// <summary>A designer path along +x from `start`, `length` long, with a node every 5 m.</summary>
        static PathBase StraightPath(Vector3 start, float length)
        {
            GameObject go = new GameObject("Path_Ledge");
            go.SetActive(false);
            PathBase path = go.AddComponent<PathBase>();
            // The 0.01 margin keeps the last node at exactly `length` despite float steps. A
            // length of 20 gives nodes at 0, 5, 10, 15 and 20.
            for (float x = 0f; x <= length + 0.01f; x += 5f)
            {
                GameObject node = new GameObject("Node");
                node.transform.SetParent(go.transform, false);
                node.transform.position = start + new Vector3(x, 0f, 0f);
                node.AddComponent<PathNode>();
            }
            // Activated only after all nodes are children, so the path sees every node when it
            // starts.
            go.SetActive(true);
            return path;
        }

        static RestrictToPath Restricted(string name, Vector3 position, PathBase path)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            RestrictToPath restrict = go.AddComponent<RestrictToPath>();
            // With no path given, the object looks for the nearest one.
            restrict.mode = path ? RestrictToPath.eMode.RestrictToSpecificPath : RestrictToPath.eMode.RestrictToNearestPath;
            restrict.path = path;
            go.SetActive(true);
            return restrict;
        }

        static void AssertNear(Vector3 expected, Vector3 actual, float tolerance)
        {
            Assert.True(Vector3.Distance(expected, actual) <= tolerance, "expected " + expected + ", was " + actual);
        }

        [Fact]
        public void AnObjectRestrictedToAPathIsHeldOnItFacingAlongIt()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 start = game.Player.transform.position + new Vector3(0f, 0f, 10f);
                PathBase path = StraightPath(start, 20f);
                // The crate starts 2 m off the path. It should snap to x = 7 on the line and turn
                // to face +x, a yaw of 90°.
                RestrictToPath crate = Restricted("Crate", start + new Vector3(7f, 0f, 2f), path);
                game.Frames(5);

                Assert.True(path.PathIsValid);
                AssertNear(start + new Vector3(7f, 0f, 0f), crate.transform.position, 0.1f);
                Assert.Equal(90f, crate.transform.eulerAngles.y, 1);
            }
        }

        /// <summary>Restricted to a sub range of the path, an object past its end is clipped back to that end; one
        /// allowed to come off the end keeps its place along the path.</summary>
        [Theory]
        [InlineData(false, 10f)]
        [InlineData(true, 15f)]
        public void ASubRangeClipsTheObjectUnlessItMayComeOffTheEnd(bool allowComeOffEnd, float expectedX)
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 start = game.Player.transform.position + new Vector3(0f, 0f, 10f);
                PathBase path = StraightPath(start, 20f);
                RestrictToPath cart = Restricted("Cart", start + new Vector3(15f, 0f, 1f), path);
                // The range 0 to 0.5 of a 20 m path is its first 10 m. A cart at 15 m is past that
                // end.
                cart.usePathSubRange = new Vector2(0f, 0.5f);
                cart.allowComeOffEnd = allowComeOffEnd;
                game.Frames(5);

                // Compared to whole metres. In both cases the cart is pulled onto the line (z back
                // to 0).
                Assert.Equal(expectedX, cart.transform.position.x - start.x, 0);
                Assert.Equal(0f, cart.transform.position.z - start.z, 1);
            }
        }

        /// <summary>Restricted to the nearest path, an object joins one only within its join range.</summary>
        [Theory]
        [InlineData(0.3f, true)]
        [InlineData(2f, false)]
        public void AnObjectJoinsTheNearestPathOnlyWithinItsJoinRange(float offPath, bool joins)
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 start = game.Player.transform.position + new Vector3(0f, 0f, 10f);
                // The path isn't passed in; the ball has to find it as the nearest.
                StraightPath(start, 20f);
                Vector3 placed = start + new Vector3(7f, 0f, offPath);
                RestrictToPath ball = Restricted("Ball", placed, null);
                game.Frames(5);

                Assert.Equal(joins, ball.path != null);
                AssertNear(joins ? start + new Vector3(7f, 0f, 0f) : placed, ball.transform.position, 0.1f);
            }
        }

        [Fact]
        public void AWayPointMoverCarriesItsTransformAlongTheLegsByDistance()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 origin = game.Player.transform.position + new Vector3(0f, 0f, 20f);
                GameObject go = new GameObject("Mover_Lift");
                go.SetActive(false);
                SimpleMoverWayPoints mover = go.AddComponent<SimpleMoverWayPoints>();
                Vector3[] points = { origin, origin + new Vector3(2f, 0f, 0f), origin + new Vector3(2f, 3f, 0f) };
                foreach (Vector3 p in points)
                {
                    GameObject wayPoint = new GameObject("WayPoint");
                    wayPoint.transform.SetParent(go.transform, false);
                    wayPoint.transform.position = p;
                    mover.wayPoints.Add(wayPoint.AddComponent<WayPointHelper>());
                }
                // The numbers assume 4 m a second at 60 frames a second. The legs are 2 m along x,
                // then 3 m up.
                mover.globalSpeedScale = 4f;
                mover.transformToModify = new GameObject("Lift").transform;
                go.SetActive(true);

                // 0.75 s covers 3 m: the whole first leg plus 1 m of the second.
                game.Frames(45);
                AssertNear(origin + new Vector3(2f, 1f, 0f), mover.transformToModify.position, 0.1f);

                // A further second would cover 4 m, more than the 2 m left, so the lift rests at
                // the last point.
                game.Frames(60);
                AssertNear(origin + new Vector3(2f, 3f, 0f), mover.transformToModify.position, 0.1f);
            }
        }

        /// <summary>A sphere agent goes after a target just outside the far sphere of a chain, through the middle
        /// sphere: A* over the overlapping spheres gives the middle centre as its next waypoint, and it ends at the
        /// far sphere's surface nearest the target.</summary>
        [Fact]
        public void ASphereAgentFindsItsWayThroughTheOverlappingSpheres()
        {
            using (BootedGame game = new BootedGame())
            {
                Vector3 origin = game.Player.transform.position + new Vector3(0f, 10f, 0f);
                GameObject gridObject = new GameObject("SphereGrid");
                gridObject.SetActive(false);
                SphereGrid grid = gridObject.AddComponent<SphereGrid>();
                grid.style = SphereGrid.Style.GetChildren;
                Vector3[] centres = { origin, origin + new Vector3(3f, 3f, 0f), origin + new Vector3(6f, 0f, 0f) };
                foreach (Vector3 c in centres)
                {
                    GameObject node = new GameObject("Sphere");
                    node.transform.SetParent(gridObject.transform, false);
                    node.transform.position = c;
                    // The end position shows the scale acting as radius, 2.5 m. Centres 0 and 1
                    // are 4.24 m apart, so those spheres overlap. Centres 0 and 2 are 6 m apart,
                    // so those don't, and the path must use the middle sphere.
                    node.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
                    GameObject visual = new GameObject("Visual");
                    visual.transform.SetParent(node.transform, false);
                    node.AddComponent<SphereNode>().scaleTarget = visual.transform;
                }
                gridObject.SetActive(true);

                Transform target = new GameObject("Target").transform;
                // The target is 1 m beyond the far sphere's surface at x = 8.5, so the agent can
                // only reach that surface point.
                target.position = origin + new Vector3(9.5f, 0f, 0f);
                GameObject agentObject = new GameObject("Agent");
                agentObject.SetActive(false);
                agentObject.transform.position = origin + new Vector3(0.5f, 0f, 0f);
                SphereAgent agent = agentObject.AddComponent<SphereAgent>();
                agent.bounds = grid;
                agent.target = target;
                agent.restingTarget = agentObject.transform;
                agent.speed = 3f;
                agentObject.SetActive(true);
                game.Frames(2);

                Vector3 next = SpherePathFinding.FindNextPosition(grid, agentObject.transform.position, target.position);
                AssertNear(centres[1], next, 0.001f);
                // After two frames the agent has begun rising toward the higher middle centre.
                Assert.True(agentObject.transform.position.y > origin.y);

                game.Frames(240);
                AssertNear(centres[2] + new Vector3(2.5f, 0f, 0f), agentObject.transform.position, 0.05f);
            }
        }

        /// <summary>A floating mover heading for a far target covers its max speed, in metres, each second.</summary>
        [Fact]
        public void AFloatingMoverTravelsAtItsMaxSpeed()
        {
            using (BootedGame game = new BootedGame())
            {
                EntityComponentFloatingMover mover = null;
                EntityBase floater = AIScene.Entity<EntityBase>("Floater", new Vector3(0f, 0f, 20f), go =>
                {
                    mover = AIScene.Part<EntityComponentFloatingMover>(go);
                    mover.maxSpeed = 1f;
                    // The huge acceleration reaches max speed almost at once, so distance is just
                    // speed times time.
                    mover.acceleration = 1000f;
                });
                // The entity gets two frames to start before it is given a target.
                game.Frames(2);
                Vector3 target = new Vector3(0f, 0f, 40f);
                mover.SetTargetAndSubTarget(true, target, target, target);
                game.Frames(60);

                // The numbers assume 60 frames a second. 60 frames at 1 m/s moves it from z = 20
                // to 21, far short of the target at 40.
                Assert.Equal(21f, floater.WorldPosition.z, 1);
            }
        }
    }
}
