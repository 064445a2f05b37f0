/*
 * Marks a scene object as an IK goal for SetIK: the body part, its weight, and whether its
 * rotation is ignored.
 */
using UnityEngine;

namespace brivatia {
    public class BipedIKSceneData : MonoBehaviour
    {
        public BipedIKLerp.eIKPart part = BipedIKLerp.eIKPart.RightHand;
        public float weight = 1f;
        public bool ignoreRotation = false;
    }
}
