/*
 * Parents this object under a chosen bone once the skeleton reports IsReady, polling in Update
 * until then. The parenting is tried once: if the bone is missing, the object stays where it is
 * and is never retried.
 */
using UnityEngine;

namespace brivatia
{
    /// <summary>
    /// Attaches a controlled object to a bone on a skeleton
    /// </summary>
    public class BipedSkeletonParenter : MonoBehaviour
    {
        public BipedSkeletonRuntimeInstance skeleton = null;
        public BipedSkeletonDefinition.eBone attachToBone = BipedSkeletonDefinition.eBone.RightHand;

        private bool isAttached = false;

        private void Update()
        {
            if (!isAttached)
            {
                if (skeleton.IsReady)
                {
                    var attachMeTo = skeleton.GetBone(attachToBone, true);
                    if (attachMeTo)
                    {
                        gameObject.transform.SetParent(attachMeTo.transform, false);
                    }

                    isAttached = true;
                }
            }
        }
    }
}
