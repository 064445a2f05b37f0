/*
 * A point in a spring-like network of balls owned by a StickyBallManager and referred to by index.
 * Each connection is stored once as one-way on the ball that made it, and on both ends in
 * allConnections. A connected pair pushes apart when closer than the manager's push distance and
 * pulls together when farther than its pull distance. Movement is either two-phase, with
 * GatherForces summing into currentForce and ResolveForce applying it, or immediate through
 * DiscreteUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class StickyBall
    {
        private StickyBallManager manager;

        /// <summary>
        /// Holds only the connections this ball created, while allConnections holds both
        /// directions. allConnectionLengths stays in step with allConnections by position.
        /// </summary>
        private List<int> connectionsOneWay = new List<int>();
        private List<int> allConnections = new List<int>();
        private List<float> allConnectionLengths = new List<float>();

        //interface
        public Vector3 Position { get; set; }
        public int ourIndex { get; set; }
        public int ourGroupIndex { get; set; }
        public Vector3 currentForce { get; set; } = Vector3.zero;
        public List<int> Connections { get { return connectionsOneWay; } }
        public List<int> AllConnections { get { return allConnections; } }

        public void OnSpawned(Vector3 position, StickyBallManager _manager, int _ourIndex)
        {
            Position = position;
            manager = _manager;
            ourIndex = _ourIndex;
        }

        public void ClearConnections()
        {
            connectionsOneWay.Clear();
            allConnections.Clear();
            allConnectionLengths.Clear();
        }

        /// <summary>
        /// Links to itself are ignored, and a pair already linked from either end is skipped. Each
        /// pair is therefore recorded once, together with its distance at the time of linking.
        /// </summary>
        public void AddNewConnection(int index)
        {
            if (index != ourIndex)
            {
                var otherBall = manager.GetBallAtIndex(index);
                if (otherBall.allConnections.Contains(ourIndex))
                {
                    //already connected from the other end?
                    return;
                }
                connectionsOneWay.Add(index);
                var length = (otherBall.Position - Position).magnitude;
                allConnections.Add(index);
                allConnectionLengths.Add(length);

                otherBall.allConnections.Add(ourIndex);
                otherBall.allConnectionLengths.Add(length);
            }
        }

        public void AddNewConnections(List<int> items)
        {
            foreach (var item in items)
            {
                AddNewConnection(item);
            }
        }

        /// <summary>
        /// Works in the XY plane only, since the Vector2 cast drops z. With push distance 1, balls
        /// 0.4 apart give a push of 0.6 away from the other ball. With pull distance 2, balls 2.5
        /// apart give a pull of 0.5 toward it. Between the two distances the result is zero.
        /// </summary>
        Vector3 ForceFromPosition(Vector3 position)
        {
            var dirV2 = (Vector2)(Position - position);
            var sqrMag = dirV2.sqrMagnitude;

            //push force
            if (sqrMag < manager.push_force_distance_sq)
            {
                var distToGo = manager.push_force_distance - dirV2.magnitude;
                return dirV2.normalized * distToGo;
            }
            //pull force
            else if (sqrMag > manager.pull_force_distance_sq)
            {
                var distToGo = dirV2.magnitude - manager.pull_force_distance;
                return -dirV2.normalized * distToGo;
            }
            return Vector3.zero;
        }

        public void GatherForces()
        {
            for (int i = 0; i < allConnections.Count; i++)
            {
                var otherIndex = allConnections[i];
                var otherBall = manager.GetBallAtIndex(otherIndex);

                var push = ForceFromPosition(otherBall.Position);
                currentForce += push;
            }
        }

        /// <summary>
        /// Applies the whole buildup at once, capped at globalScale times elapsed, then clears it.
        /// Example: a force of length 3 with globalScale 2 and elapsed 0.5 moves the ball 1 unit
        /// along the force.
        /// </summary>
        public void ResolveForce(float elapsed)
        {
            if (currentForce != Vector3.zero)
            {
                var clampedMag = Mathf.Clamp(currentForce.magnitude, 0, manager.globalScale * elapsed);
                var clampedForce = currentForce.normalized * clampedMag;

                Position += clampedForce;

                currentForce = Vector3.zero;
            }
        }


        /// <summary>
        /// Only connections listed in onlyInteractWith count. The move is capped at globalScale
        /// times travelAllowed and applied at once, and the return value tells whether the ball
        /// moved.
        /// </summary>
        public bool DiscreteUpdate(List<int> onlyInteractWith)
        {
            var totalForce = Vector3.zero;
            foreach (var connectIndex in allConnections)
            {
                if (!onlyInteractWith.Contains(connectIndex))
                    continue;

                var otherBall = manager.GetBallAtIndex(connectIndex);
                var push = ForceFromPosition(otherBall.Position);
                totalForce += push;
            }

            if (totalForce != Vector3.zero)
            {
                var clampedMag = Mathf.Clamp(totalForce.magnitude, 0, manager.globalScale * manager.travelAllowed);
                totalForce = totalForce.normalized * clampedMag;

                Position += totalForce;

                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Unlike the pair forces, this uses full 3D distance. The push points from the other point
        /// toward this ball: push distance 1 and a gap of 0.25 give a push of length 0.75.
        /// </summary>
        public bool CalcIntersectionPushDirection(Vector3 other, out Vector3 push)
        {
            var distanceV3 = Position - other;
            if (distanceV3.sqrMagnitude >= manager.push_force_distance_sq)
            {
                push = Vector3.zero;
                return false;
            }
            push = -distanceV3.normalized * (distanceV3.magnitude - manager.push_force_distance);
            return true;
        }

        /// <summary>
        /// A breadth-first walk over allConnections. The frontier list doubles as the seen list, so
        /// each reachable ball, this one first, is visited once.
        /// </summary>
        public List<int> FindAllConnected()
        {
            var visited = new List<int>();
            var frontier = new List<int>();
            frontier.Add(ourIndex);

            for (int i = 0; i < frontier.Count; i++)
            {
                var val = frontier[i];
                visited.Add(val);

                var ball = manager.GetBallAtIndex(val);
                foreach (var item in ball.allConnections)
                {
                    if (!frontier.Contains(item))
                    {
                        frontier.Add(item);
                    }
                }
            }

            return visited;
        }

    }
}
