/*
 * Places a particle effect where a line from a character's head, raised by bonusHeight, down to
 * its hips crosses the chosen layers, and aligns the effect to the surface normal there. The
 * effect plays while there is a hit and stops otherwise. The head and hip bones come from
 * SetupJohn, which resolves m_Character to a transform and finds a biped skeleton among its
 * children. SetupJohn runs at the end of every Update, so bones found in one frame are first used
 * in the next.
 */
using Brivatia;
using UnityEngine;
using UnityEngine.VFX.Utility;

namespace brivatia
{
    public class RiverJohnVFX : MonoBehaviour
    {
        public LayerMask layersToCheck;
        BipedSkeletonRuntimeInstance bipedSkeletonRuntimeInstance;
        Transform head;
        Transform hip;

        public float bonusHeight;

        public Object
            m_Character; // reference to the game object instance this component is affecting - used for reading transforms

        public ParticleSystem johnRiverVFX;


        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (head && hip)
            {
                var head = this.head.position;
                var hip = this.hip.position;
                RaycastHit hit;
                // Runs from above the head down to the hip, so the hit is the first collider on
                // layersToCheck met on the way down.
                var linecastHit = Physics.Linecast(head + Vector3.up * bonusHeight, hip, out hit, layersToCheck.value);
                if (linecastHit)
                {
                    johnRiverVFX.transform.position = hit.point;
                    // Rotating from the effect's current up to the normal, on top of its existing
                    // rotation, tilts it onto the surface and keeps its spin around that axis.
                    johnRiverVFX.transform.rotation =
                        Quaternion.FromToRotation(johnRiverVFX.transform.up, hit.normal) *
                        johnRiverVFX.transform.rotation;
            
                    if (!johnRiverVFX.isPlaying)
                    {
                        johnRiverVFX.Play();
                    }
                }else if (johnRiverVFX.isPlaying)
                {
                    johnRiverVFX.Stop();
                }

            }

            // Repeats the lookup on every frame, even after the bones have been found.
            SetupJohn();
        }

        void SetupJohn()
        {
            if (m_Character != null)
            {
                var characterInstance = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<Transform>(m_Character);

                if (characterInstance)
                {
                    bipedSkeletonRuntimeInstance = characterInstance.GetComponentInChildren<BipedSkeletonRuntimeInstance>();
                    if (bipedSkeletonRuntimeInstance)
                    {
                        head = bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Head).transform;
                        hip = bipedSkeletonRuntimeInstance.GetBone(BipedSkeletonDefinition.eBone.Hips).transform;
                    }
                }
            }
        }

        /// <summary>
        /// Draws the same raised head-to-hip segment that Update linecasts.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            if (head && hip)
            {
                var head = this.head.position;
                var hip = this.hip.position;
                Gizmos.color = Color.blue;
                Gizmos.DrawLine(head + Vector3.up * bonusHeight, hip);
            }
        }
    }
}
