// Stands in for Obi 6's components around actors (Obi.ObiParticleAttachment, ObiColliderBase, ObiCollider,
// ObiRigidbody, ObiCollisionMaterial, ObiRopeCursor, ObiRopeExtrudedRenderer, ObiRopeLineRenderer, ObiRopeSection,
// ObiParticleRenderer, ObiPathSmoother): they keep their settings; nothing is attached, collided or drawn. A cursor
// changes a rope's rest length by scaling its elements' rest lengths.
using UnityEngine;

namespace Obi
{
    public class ObiParticleAttachment : MonoBehaviour
    {
        public enum AttachmentType
        {
            Static,
            Dynamic,
        }

        public Transform target;
        public ObiParticleGroup particleGroup;
        public AttachmentType attachmentType = AttachmentType.Static;
        public float compliance;
        public float breakThreshold = float.PositiveInfinity;
    }

    public abstract class ObiColliderBase : MonoBehaviour
    {
        public int Phase { get; set; }
    }

    public class ObiCollider : ObiColliderBase
    {
    }

    public class ObiRigidbody : MonoBehaviour
    {
    }

    public class ObiCollisionMaterial : ScriptableObject
    {
    }

    public class ObiRopeCursor : MonoBehaviour
    {
        /// <summary>Sets the rope's rest length (each element's rest length is scaled to match).</summary>
        public void ChangeLength(float newLength)
        {
            ObiRopeBase rope = GetComponent<ObiRopeBase>();
            if (rope == null || newLength < 0f)
            {
                return;
            }
            float current = rope.restLength;
            int count = rope.elements.Count;
            foreach (ObiStructuralElement element in rope.elements)
            {
                element.restLength = current > 0f ? element.restLength * newLength / current : newLength / count;
            }
        }
    }

    public class ObiRopeSection : ScriptableObject
    {
    }

    public class ObiRopeExtrudedRenderer : MonoBehaviour
    {
        public ObiRopeSection section;
        public float thicknessScale = 0.8f;
        public Vector2 uvScale = Vector2.one;
    }

    public class ObiRopeLineRenderer : MonoBehaviour
    {
    }

    public class ObiParticleRenderer : MonoBehaviour
    {
        public Shader shader;
        public float radiusScale = 1f;
    }

    public class ObiPathSmoother : MonoBehaviour
    {
        public float smoothing;
    }
}
