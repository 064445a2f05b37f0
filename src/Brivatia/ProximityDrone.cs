/*
 * Drives a tendril attack on the main player through a four-state machine ticked each frame. From
 * PLAYER_DETECTED, a pooled tendril is placed over the player and moved from start height to grasp
 * height, then to kill height, after which the player's damage is set to its limit. Heights are
 * the world y of three transforms, and each phase's progress is elapsed time scaled by that
 * phase's speed. Movement and input restrictions go through shared counters on the player status,
 * changed only when this drone's own flags flip so that its increments and decrements stay paired.
 */
using UnityEngine;
using System.Collections.Generic;
using Brivatia;

namespace brivatia
{
    public class ProximityDrone : MonoBehaviour
    {
        /// <summary>
        /// TickTendrils only moves forward from PLAYER_DETECTED, so that state is entered by
        /// writing the public field. IDLE lifts any restriction this drone added, and KILL_PLAYER
        /// has no exit inside TickTendrils.
        /// </summary>
        public enum ProximityDroneTendrilState
        {
            IDLE,
            PLAYER_DETECTED,
            GRASP_PLAYER,
            KILL_PLAYER
        }

        public GameObject m_TendrilObj;

        /// <summary>
        /// Each phase ends once elapsed seconds times speed reach the height gap. For example, a
        /// gap of 4 at speed 2 takes 2 s.
        /// </summary>
        public float m_TendrilGraspSpeed = 2.0f;

        public float m_TendrilKillSpeed = 1.0f;

        public float m_TendrilReleaseSpeed = 0.5f;
        
        public Transform m_TendrilStartPosition;

        public Transform m_TendrilGraspPosition;

        public Transform m_TendrilKillPosition;

        private float m_TendrilGraspStartTime = 0.0f;
        private float m_TendrilDistToMove = 0.0f;

        /// <summary>
        /// Awake appends four clones, so any entries assigned in the inspector stay at the front
        /// and share the round-robin.
        /// </summary>
        public List<GameObject> m_TendrilPool = new List<GameObject>();
        private GameObject m_ActiveTendril = null;
        private int m_TendrilIndex = 0;

        /// <summary>
        /// Record what this drone has currently added to the shared restriction counters.
        /// </summary>
        bool restrictMainPlayerMovement = false;
        bool restrictMainPlayerInput = false;

        public ProximityDroneTendrilState m_ProximityDroneTendrilState = ProximityDroneTendrilState.IDLE;

        private void Awake()
        {
            // Creates four clones parented to the drone, placed at the world origin and left
            // inactive until GetTendril hands them out.
            for (int i = 0; i < 4; ++i)
            {
                var newObj = Instantiate(m_TendrilObj);
                newObj.transform.parent = this.transform;
                newObj.transform.position = Vector3.zero;
                newObj.transform.rotation = Quaternion.identity;

                m_TendrilPool.Add(newObj);
                newObj.SetActive(false);
            }
        }

        GameObject GetTendril()
        {
            GameObject tendril = m_TendrilPool[m_TendrilIndex];
            // Round-robin index. With four entries, index 3 wraps to 0, so the fifth call reuses
            // the first tendril whether or not it is still in use.
            m_TendrilIndex = (m_TendrilIndex + 1) % m_TendrilPool.Count;

            if (!tendril.activeSelf)
            {
                tendril.SetActive(true);
            }
            return tendril;
        }

        /// <summary>
        /// Adds or removes one from each shared counter only when the requested value differs from
        /// this drone's flag. Repeated calls with the same values, such as IDLE on every frame,
        /// change nothing.
        /// </summary>
        void SetProximityDroneSedimentMovement(bool restrictMovement, bool restrictInput)
        {
            if (restrictMainPlayerMovement != restrictMovement)
            {
                restrictMainPlayerMovement = restrictMovement;
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.externalSystemsRestricting_MoveAround += (restrictMovement ? 1 : -1);
            }

            if (restrictMainPlayerInput != restrictInput)
            {
                restrictMainPlayerInput = restrictInput;
                AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.externalSystemsRestricting_PlayerInput += (restrictInput ? 1 : -1);
            }
        }

		private void TickTendrils()
        {
            if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            {
                return;
            }

            Vector3 playerPos = AppManagerSomerville.singleton.gameSettings.currentPlayerEntity.transform.position;

            switch (m_ProximityDroneTendrilState)
			{
                case ProximityDroneTendrilState.IDLE:
                    // Runs every idle frame; after the first call it is a no-op unless a
                    // restriction was left on.
                    SetProximityDroneSedimentMovement(false, false);
                    break;

                case ProximityDroneTendrilState.PLAYER_DETECTED:
                    m_ActiveTendril = GetTendril();
                    if (m_ActiveTendril != null)
                    {
                        SetProximityDroneSedimentMovement(true, false);

                        m_TendrilGraspStartTime = Time.time;
                        // Initial placement adds the start transform's world position to the
                        // player position. The GRASP case overwrites it on the next tick.
                        m_ActiveTendril.transform.position = playerPos + m_TendrilStartPosition.position;

                        m_TendrilDistToMove = Mathf.Abs(m_TendrilStartPosition.position.y - m_TendrilGraspPosition.position.y);
                        m_ProximityDroneTendrilState = ProximityDroneTendrilState.GRASP_PLAYER;
                    }
                    break;

				case ProximityDroneTendrilState.GRASP_PLAYER:
                    {
                        // Mathf.Lerp clamps its factor to 0..1, so the tendril stops at grasp
                        // height even when move passes 1.
                        float timeSinceGraspStarted = (Time.time - m_TendrilGraspStartTime) * m_TendrilGraspSpeed;
                        float move = timeSinceGraspStarted / m_TendrilDistToMove;

                        float t = Mathf.Lerp(m_TendrilStartPosition.position.y, m_TendrilGraspPosition.position.y, move);
                        m_ActiveTendril.transform.position = new Vector3(playerPos.x, playerPos.y + t, playerPos.z);

                        // when the tendril reaches it's target position transition to kill state
                        if (move >= 1.0f)
                        {
                            // restrict both player movement and player input
                            SetProximityDroneSedimentMovement(true, true);

                            // Restarts the clock so the kill phase measures its own time from
                            // zero.
                            m_TendrilGraspStartTime = Time.time;

                            m_TendrilDistToMove = Mathf.Abs(m_TendrilGraspPosition.position.y - m_TendrilKillPosition.position.y);
                            m_ProximityDroneTendrilState = ProximityDroneTendrilState.KILL_PLAYER;

                        }
                    }
                    break;

				case ProximityDroneTendrilState.KILL_PLAYER:
                    {
                        float timeSinceGraspStarted = (Time.time - m_TendrilGraspStartTime) * m_TendrilKillSpeed;
                        float move = timeSinceGraspStarted / m_TendrilDistToMove;

                        float t = Mathf.Lerp(m_TendrilGraspPosition.position.y, m_TendrilKillPosition.position.y, move);
                        m_ActiveTendril.transform.position = new Vector3(playerPos.x, playerPos.y + t, playerPos.z);

                        // when the tendril reaches its kill position the player is killed
                        if (move >= 1.0f)
                        {
                            // Killing is done by raising damage to the limit. MasterGameStatus
                            // treats damage at the limit as death and, after its wait period,
                            // requests a restart. The state stays KILL_PLAYER, so this assignment
                            // repeats each frame.
                            AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerDamageCurrentLevel = AppManagerSomerville.singleton.gameStatus.currentPlayerStatus.playerDamageLimit;
                        }
                    }
                    break;
            }
        }

        // Update is called once per frame
        void Update()
        {
            TickTendrils();
        }
    }
}
