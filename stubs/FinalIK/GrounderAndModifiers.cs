// Stands in for Final IK's grounders and offset modifiers (RootMotion.FinalIK.Grounder, GrounderFBBIK,
// GrounderQuadruped, OffsetModifier, Amplifier): they keep their bones and weights; nothing is grounded or offset.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public abstract class Grounder : MonoBehaviour
    {
        public float weight = 1f;
    }

    public class GrounderFBBIK : Grounder
    {
    }

    public class GrounderQuadruped : Grounder
    {
        public Transform characterRoot;
        public Transform pelvis;
        public Transform lastSpineBone;
        public Transform head;
    }

    public abstract class OffsetModifier : MonoBehaviour
    {
        public float weight = 1f;
    }

    public class Amplifier : OffsetModifier
    {
        [System.Serializable]
        public class Body
        {
            public Transform transform;
            public Transform relativeTo;
        }

        public Body[] bodies = new Body[0];
    }
}
