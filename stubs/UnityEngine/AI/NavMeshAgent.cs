// Stands in for the Unity engine (UnityEngine.AI.NavMeshAgent): settings kept; the world is flat and walkable
// everywhere, so a path is the straight line from the agent to its destination. StepAgents, called once a
// frame by the player loop, carries agents along that line at their speed, as Unity's navigation update does.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();

        private bool hasSimulatedPosition;
        private Vector3 simulatedPosition;
        private bool hasPath;
        private Vector3 destinationValue;

        public NavMeshAgent()
        {
            lock (agents)
            {
                agents.Add(this);
            }
        }

        public float speed { get; set; } = 3.5f;

        public float angularSpeed { get; set; } = 120f;

        public bool autoBraking { get; set; } = true;

        public float radius { get; set; } = 0.5f;

        public int agentTypeID { get; set; }

        public bool updatePosition { get; set; } = true;

        public bool updateRotation { get; set; } = true;

        public bool updateUpAxis { get; set; } = true;

        public bool autoTraverseOffMeshLink { get; set; } = true;

        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;

        // Every point of the flat world is on the nav mesh.
        public bool isOnNavMesh { get { return true; } }

        // The flat world has no off-mesh links.
        public bool isOnOffMeshLink { get { return false; } }

        public OffMeshLinkData currentOffMeshLinkData { get { return default(OffMeshLinkData); } }

        // The agent's simulated position: the transform's until the code or a Warp sets it.
        public Vector3 nextPosition
        {
            get { return hasSimulatedPosition ? simulatedPosition : transform.position; }
            set
            {
                simulatedPosition = value;
                hasSimulatedPosition = true;
                if (updatePosition)
                {
                    transform.position = value;
                }
            }
        }

        public Vector3 destination
        {
            get { return hasPath ? destinationValue : nextPosition; }
            set { SetDestination(value); }
        }

        // A copy of the current path, from the agent's position to its destination.
        public NavMeshPath path
        {
            get
            {
                NavMeshPath copy = new NavMeshPath();
                if (hasPath)
                {
                    copy.Set(new Vector3[] { nextPosition, destinationValue }, NavMeshPathStatus.PathComplete);
                }
                return copy;
            }
        }

        public NavMeshPathStatus pathStatus
        {
            get { return hasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid; }
        }

        public bool SetDestination(Vector3 target)
        {
            destinationValue = target;
            hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            hasPath = false;
        }

        // Moves the agent and its transform to the position at once and drops its path.
        public bool Warp(Vector3 newPosition)
        {
            simulatedPosition = newPosition;
            hasSimulatedPosition = true;
            transform.position = newPosition;
            hasPath = false;
            return true;
        }

        public void CompleteOffMeshLink()
        {
        }

        // One navigation step of every live, enabled agent.
        internal static void StepAgents(float deltaTime)
        {
            NavMeshAgent[] snapshot;
            lock (agents)
            {
                agents.RemoveAll(a => a == null);
                snapshot = agents.ToArray();
            }
            foreach (NavMeshAgent agent in snapshot)
            {
                if (agent.isActiveAndEnabled)
                {
                    agent.Step(deltaTime);
                }
            }
        }

        private void Step(float deltaTime)
        {
            if (!hasPath || speed <= 0f || deltaTime <= 0f)
            {
                return;
            }
            Vector3 position = nextPosition;
            Vector3 toTarget = destinationValue - position;
            float remaining = toTarget.magnitude;
            if (remaining < 1e-5f)
            {
                return;
            }
            float step = System.Math.Min(speed * deltaTime, remaining);
            Vector3 direction = toTarget / remaining;
            nextPosition = position + direction * step;
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0,
        HighQualityObstacleAvoidance = 4
    }
}
