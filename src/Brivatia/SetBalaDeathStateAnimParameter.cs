using UnityEngine;

namespace brivatia
{
    /**
     * This script sets the parameter values for the Bala_Death_State animator component
     * These parameter values are used to determine whether the player has entered Bala's field of vision (FOV)
     * It also sets the parameter values for the Bala_Reaching_State animator component
     * These parameter values are used to determine whether Bala is reaching out towards the player
     **/
    public class SetBalaDeathStateAnimParameter : StateMachineBehaviour
    {
        //-----CONSTANTS-----
        private const string c_Player_InVision_AnimName = "Player_InVision";
        /// <summary>
        /// These strings must match the animator parameter names exactly or SetBool has no effect.
        /// </summary>
        private const string c_Player_CloseProximity_AnimName = "Player_CloseProximity";
        private const string c_Player_Grab_AnimName = "Player_Grab";
        private const string c_Bala_Reaching_AnimName = "Bala_Reaching";

        public bool m_SetBalaReaching = false;
        [ConditionalHide("m_SetBalaReaching")]
        public bool m_BalaReaching = false;

        public bool m_SetPlayerDistances = false;
        [ConditionalHide("m_SetPlayerDistances")]
        public float m_IdleDistance = 10.0f;        // process more complicated behavior when less in distance than this value
        [ConditionalHide("m_SetPlayerDistances")]
        public float m_CloseDistance = 2.0f;        // final distance between bala head and player


        //-----PRIVATE VARIABLES-----
        private bool m_PlayerInVision = false;
        private bool m_PlayerCloseProximity = false;
        private EntityPlayer m_PlayerEntity = null;


        //***********************
        override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (m_PlayerEntity == null)
            {
                // Cached once found; until the player exists no parameters are written.
                m_PlayerEntity = AppManagerSomerville.Helper_PlayerEntity;
            }

            Transform balaHeadTrans = animator.transform;
            // Parameters keep their last values while no player is present.
            if (m_PlayerEntity && balaHeadTrans)
            {
                // Update local variables m_PlayerInVision and m_PlayerCloseProximity
                UpdateBalaPlayerVision(balaHeadTrans, m_PlayerEntity.PositionTracker);

                // Update animator parameters
                animator.SetBool(c_Player_InVision_AnimName, m_PlayerInVision);
                animator.SetBool(c_Player_CloseProximity_AnimName, m_PlayerCloseProximity);
                if (m_SetBalaReaching == true)
                {
                    // Written only when enabled, so states without this flag leave Bala_Reaching
                    // untouched.
                    animator.SetBool(c_Bala_Reaching_AnimName, m_BalaReaching);
                }
            }
        }


        //***********************
        private void UpdateBalaPlayerVision(Transform balaTrans, Transform playerTrans)
        {
            // Full 3D distance, while the facing test below ignores height.
            float distance = Vector3.Distance(balaTrans.position, playerTrans.position);
            if (distance < m_IdleDistance)
            {
                // The player direction is normalized with its Y component included before Y is
                // dropped, so height lowers the dot's magnitude.
                float dotProduct = MathUtils.Vec3DotIgnoreY(balaTrans.forward, Vector3.Normalize(playerTrans.position - balaTrans.position));
                // A negative dot counts as in vision, meaning the player is behind the transform's
                // forward axis; this follows how the head's forward is set up.
                m_PlayerInVision = dotProduct < 0.0f;
                // Close proximity requires vision too, so a near player outside the view cone
                // gives false.
                m_PlayerCloseProximity = m_PlayerInVision && (distance < m_CloseDistance);
            }
            else
            {
                // Beyond m_IdleDistance both flags reset, so an old sighting never lingers.
                m_PlayerInVision = false;
                m_PlayerCloseProximity = false;
            }
        }
    }
}
