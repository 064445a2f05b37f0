/*
 * Holds one object's rope attachment: the attachment component, whether the rope may pull the
 * object around, and a group index defaulting to -1.
 */
using Obi;
using UnityEngine;

namespace brivatia
{
    [AddComponentMenu("brivatia/Obi/JSObiAttachPoint")]
    public class JSObiAttachPoint : MonoBehaviour
    {
        public ObiParticleAttachment ParticleAttachment { get; set; }
        [Header("Set this to allow the rope to pull this around")]
        public bool                  isDynamic          = false;
        public int                   ObiGroupIndex      { get; set; } = -1;
    }
}
