// Stands in for the Unity engine (UnityEngine.AI.NavMesh and its query types NavMeshPath, NavMeshHit,
// NavMeshQueryFilter, NavMeshPathStatus, NavMeshBuildSettings, OffMeshLinkData): answers as a flat world
// that is walkable everywhere answers.
namespace UnityEngine.AI
{
    public static class NavMesh
    {
        // Every point is on the nav mesh, so the nearest nav mesh point is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
        {
            hit = new NavMeshHit(sourcePosition);
            return true;
        }

        // Only the built-in agent type (Humanoid, id 0) exists; past it Unity answers with an id of -1.
        public static NavMeshBuildSettings GetSettingsByIndex(int index)
        {
            return new NavMeshBuildSettings(index == 0 ? 0 : -1);
        }
    }

    public class NavMeshPath
    {
        private Vector3[] cornersValue = new Vector3[0];
        private NavMeshPathStatus statusValue = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners { get { return (Vector3[])cornersValue.Clone(); } }

        public NavMeshPathStatus status { get { return statusValue; } }

        internal void Set(Vector3[] newCorners, NavMeshPathStatus newStatus)
        {
            cornersValue = newCorners;
            statusValue = newStatus;
        }
    }

    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public struct NavMeshHit
    {
        private Vector3 positionValue;

        internal NavMeshHit(Vector3 position)
        {
            positionValue = position;
        }

        public Vector3 position { get { return positionValue; } }
    }

    public struct NavMeshQueryFilter
    {
        private int agentTypeIDValue;
        private int areaMaskValue;

        public int agentTypeID
        {
            get { return agentTypeIDValue; }
            set { agentTypeIDValue = value; }
        }

        public int areaMask
        {
            get { return areaMaskValue; }
            set { areaMaskValue = value; }
        }
    }

    public struct NavMeshBuildSettings
    {
        private int agentTypeIDValue;

        internal NavMeshBuildSettings(int agentTypeID)
        {
            agentTypeIDValue = agentTypeID;
        }

        public int agentTypeID
        {
            get { return agentTypeIDValue; }
            set { agentTypeIDValue = value; }
        }
    }

    public struct OffMeshLinkData
    {
        private Vector3 startPosValue;
        private Vector3 endPosValue;

        public Vector3 startPos { get { return startPosValue; } }

        public Vector3 endPos { get { return endPosValue; } }
    }
}
