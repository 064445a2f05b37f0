/*
 * Each LateUpdate resolves the entity to follow, retrying until it is found, and places this
 * transform on it once a FlightGuide reports that its path has moved. With no reference set, the
 * player entity is used. A referenced entity that is not the player has a shield child hidden, and
 * its "geo" child is hidden until flight starts. It is followed through its "attach_skel" node
 * when that node exists. Before flight starts nothing is moved. The first frame the guide moves
 * activates this transform's first child, and the start stays latched from then on.
 */
namespace brivatia
{
    using UnityEngine;

    public class FlightOrientation : MonoBehaviour
    {
        /// <summary>
        /// When left empty, the player entity is used instead of a resolved reference.
        /// </summary>
        public UnityEngine.Object m_EntityRef = null;
        public FlightGuide m_FlightGuide;
        private EntityAnimated m_Entity = null;
        
        /// <summary>
        /// Cleared once, on the first frame after flight starts, so the "geo" child is re-shown
        /// only one time.
        /// </summary>
        private bool m_EntityHidden = true;
        
        /// <summary>
        /// Set only when the referenced entity resolves to something other than the player; it
        /// chooses the attach node as the follow point.
        /// </summary>
        private bool m_EtnaFlight = false;
        private Transform m_EtnaAttachSkel = null;
        private Transform m_EtnaGeo = null;
        
        private bool m_FlightStarted = false;

        void LateUpdate()
        {
            // Resolution runs again each frame while no entity has been found, so a reference can
            // resolve late.
            if (!m_Entity)
            {
                if (!m_EntityRef)
                {
                    // we can have the player entity as a default
                    m_Entity = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity();
                }
                else
                {
                    m_Entity = ReferencingUtils.ResolveGameObjectFromReferenceOrDirectLinkOrEntityAssetTagId<EntityAnimated>(m_EntityRef, false);

                    if (m_Entity &&
                        m_Entity != AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity())
                    {
                        // hide the hex shield.
                        m_Entity.SpawnedAnimatorInstance.transform.GetChild(0).Find("shield_grp1").gameObject.SetActive(false);

                        // check for Etna shield on NPC
                        m_EtnaAttachSkel = m_Entity.SpawnedAnimatorInstance.transform.GetChild(1).Find("attach_skel");
                        m_EtnaGeo = m_Entity.SpawnedAnimatorInstance.transform.Find("geo");
                        if (m_EtnaGeo)
                        {
                            m_EtnaGeo.gameObject.SetActive(false);
                        }

                        m_EtnaFlight = true;
                    }
                }
            }

            if (m_Entity && m_FlightGuide)
            {
                // The flight start is latched on the first frame that the guide reports movement,
                // and it never resets.
                if (!m_FlightStarted && m_FlightGuide.FightPathMovedThisFrame)
                {
                    transform.GetChild(0).gameObject.SetActive(true);
                    m_FlightStarted = true;
                }
                
                if(!m_FlightStarted)
                {
                    return;
                }

                if (m_EntityHidden && m_EtnaFlight)
                {
                    if (m_EtnaGeo)
                    {
                        m_EtnaGeo.gameObject.SetActive(true);
                    }

                    m_EntityHidden = false;
                }
                
                // The facing follows the direction of the guide's path change between frames, not
                // the entity's own orientation.
                transform.rotation = Quaternion.LookRotation(m_FlightGuide.FlightPathFrameDiff.normalized);
                // In the NPC case the entity is followed if m_EtnaAttachSkel was not found.
                transform.position = m_EtnaFlight && m_EtnaAttachSkel ? m_EtnaAttachSkel.position : m_Entity.transform.position;
            }
        }
    }
}
