/*
 * Flies a character-controller entity through the area of a FlightGuide during late update. Init
 * caches the controller, the current input controller, the owner transform and the first
 * FlightGuide found across loaded scenes, and it retries each frame until the input manager exists
 * and the owner uses a CharacterController. Each frame the travel direction comes from the guide's
 * frame-to-frame path difference. Held horizontal and vertical input tilts the target rotation and
 * drives per-axis velocities that accelerate, cap and decay, and the controller moves along world
 * Y and Z. The position is then pulled back into the guide's area if it left.
 */
using System.Collections.Generic;
using UnityEngine;

namespace brivatia
{
    public class EntityComponentFlyMovement : EntityComponent
    {
        /// <summary>
        /// Step sizes are applied once per frame and are not scaled by delta time; only the final
        /// displacement is.
        /// </summary>
        public float m_VertMaxVelocity = 0.3f;
        public float m_VertAcc = 0.3f;
        public float m_VertDecc = 0.3f;
        
        public float m_HorMaxVelocity = 0.3f;
        public float m_HorAcc = 0.3f;
        public float m_HorDecc = 0.3f;
        [Range(0, 90)] public float m_VerticalAngleRange = 60;
        [Range(0, 90)] public float m_HorizantalAngleRange = 60;



        /// <summary>
        /// Signed velocities kept between frames. The horizontal one is stored negated and flipped
        /// back when it is applied to world Z.
        /// </summary>
        private float m_HorizantalVelocity;
        private float m_VerticalVelocity;
        /// <summary>
        /// Slerp fraction per second toward the target rotation; e.g. 5 at 0.02 s per frame closes
        /// a tenth of the remaining angle each frame.
        /// </summary>
        public float m_RotSpeed;
        public bool m_EnableWobbleMovement;
        public bool m_EnableDebug;

        [HideInInspector]
        public Vector3 m_TravelDir = Vector3.zero;

        private Transform m_RootTrans;
        private CharacterController m_CharacterController;
        private InputControllerSomerville m_InputController;

        private bool m_Init = false;

        private void Init()
        {
            if (!m_Init && AppManagerSomerville.singleton.inputControllerManager && owner.IsUsingCharacterControllerComponent)
            {
                m_CharacterController = owner.unityCharacterController;
                m_InputController = AppManagerSomerville.singleton.inputControllerManager.currentInputController;
                m_RootTrans = owner.transform;
            
                List<FlightGuide> flightGuides = UnityUtils.FindComponentsInAllScenes<FlightGuide>(true);
                m_FlightGuide = flightGuides[0];
                m_Init = true;

                m_TravelDir = Vector3.zero;
            }
        }

        private FlightGuide m_FlightGuide;
        public override void OnLateUpdate(float deltaTime)
        {
            if (!AppManagerSomerville.IsGameReady)
                return;

            Init();
            
            UpdateFlightVelocityDirection();

            // Runs after the move, so a frame that left the area ends on the area's closest point.
            if(m_FlightGuide != null && !m_FlightGuide.Area.IsInside(m_RootTrans.position, false)) 
			{
                m_RootTrans.position = m_FlightGuide.Area.GetClosestPoint(m_RootTrans.position);
            }

            if (m_EnableDebug)
            {
                Debug.DrawLine(m_FlightGuide.Area.GetWorldSpaceBounds().max, m_FlightGuide.Area.GetWorldSpaceBounds().max + -m_TravelDir * 
                    Vector3.Distance(m_FlightGuide.Area.GetWorldSpaceBounds().min, m_FlightGuide.Area.GetWorldSpaceBounds().max), Color.white);
            }

        }

        
        private void UpdateFlightVelocityDirection()
        {
            if (!m_Init)
                return;

            // True when the stored direction is still zero and the guide has moved. A frame where
            // the guide stands still zeroes m_TravelDir again through normalizing a zero vector,
            // so the snap can repeat after a pause.
            var initialised = (m_TravelDir.magnitude == 0) && m_FlightGuide.FlightPathFrameDiff.magnitude > 0;
            
            // compute the fly direction relative to flightpath
            m_TravelDir = m_FlightGuide.FlightPathFrameDiff.normalized;
            


            //Get input
            m_InputController.GetInput(InputControllerSomerville.eControlType.MoveHorizontal, out var x, InputControllerSomerville.eTrigger.OnHeld);
            m_InputController.GetInput(InputControllerSomerville.eControlType.MoveVertical, out var y, InputControllerSomerville.eTrigger.OnHeld);
        
            Vector3 move = new Vector3(x, y, 0);
            Quaternion rot = Quaternion.LookRotation(m_TravelDir);

            FlightMovementRotation(move, rot);

            // set rotation facing the right way the first time only
            if (initialised)
            {
                // Set after the slerp, so that frame faces along the path at once instead of
                // easing there.
                m_RootTrans.rotation = Quaternion.LookRotation(m_TravelDir);
            }
            
            if (m_EnableDebug)
            {
                Debug.DrawLine(m_RootTrans.position, m_RootTrans.position + move, ColourLibrary.Yellow.Cyber);
            }


        }
        
        private void FlightMovementRotation(Vector3 move, Quaternion rot)
        {
            if (move.magnitude > 0)
            {
                // Negative angles are moved into 0-360; e.g. move.y 0.5 with a range of 60 gives
                // -30, stored as 330.
                float yVal = -move.y * m_VerticalAngleRange;
                if(yVal < 0)
                    yVal = 360 + yVal;
                                
                rot = Quaternion.LookRotation(Quaternion.Euler(0,0,yVal) * m_TravelDir, Vector3.forward);
                rot *= Quaternion.Euler(0, 0, 90);

                // clamped yaw control
                float xVal = -move.x * m_HorizantalAngleRange;
                if(xVal < 0)
                    xVal = 360 + xVal;
                rot *= Quaternion.Euler(0,0,xVal);
            }

            m_RootTrans.rotation = Quaternion.Slerp(m_RootTrans.rotation, rot, m_RotSpeed * Time.deltaTime);


            Vector3 velocity = Vector3.zero;
            if (move.magnitude > 0)
            {
                // For example, HorAcc 0.3 with full input reaches the default 0.3 cap in one
                // frame. An axis without input keeps its value while the other axis has input,
                // because decay runs only when both are zero.
                m_HorizantalVelocity += -move.x * m_HorAcc;
                m_VerticalVelocity += move.y * m_VertAcc;

                if (Mathf.Abs(m_HorizantalVelocity) > m_HorMaxVelocity)
                {
                    m_HorizantalVelocity = m_HorMaxVelocity * Mathf.Sign(m_HorizantalVelocity);
                }

                if (Mathf.Abs(m_VerticalVelocity) > m_VertMaxVelocity)
                {
                    m_VerticalVelocity = m_VertMaxVelocity * Mathf.Sign(m_VerticalVelocity);
                }
            }
            else
            {
                // Each axis drops by its deceleration per frame and snaps to zero once it is
                // smaller; e.g. 0.5 with a deceleration of 0.3 becomes 0.2, then 0.
                float xval = Mathf.Abs(m_HorizantalVelocity);
                if (xval > 0)
                {
                    if (xval < m_HorDecc)
                    {
                        m_HorizantalVelocity = 0;
                    }
                    else
                    {
                        m_HorizantalVelocity += m_HorizantalVelocity < 0 ? m_HorDecc : -m_HorDecc;
                    }
                }

                float yVal = Mathf.Abs(m_VerticalVelocity);
                if (yVal > 0)
                {
                    if (yVal < m_VertDecc)
                    {
                        m_VerticalVelocity = 0;
                    }
                    else
                    {
                        m_VerticalVelocity += m_VerticalVelocity < 0 ? m_VertDecc : -m_VertDecc;
                    }
                }
            }

            // Displacement is along world Z and Y only, not relative to m_TravelDir; positive
            // horizontal input moves toward +Z.
            velocity.z = -m_HorizantalVelocity;
            velocity.y = m_VerticalVelocity;
            m_CharacterController.Move(velocity * Time.deltaTime);
            
            // The animator's SteerSpeed float becomes 1 while input magnitude exceeds 0.1, and 0
            // otherwise.
            if (m_EnableWobbleMovement)
            {
                (owner as EntityAnimated).SpawnedAnimatorInstance.SetFloat("SteerSpeed",move.magnitude > 0.1f ? 1 : 0);
            }
            
        }
    }
}
