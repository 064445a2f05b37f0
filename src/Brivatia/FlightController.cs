/*
 * Drives a flying character in the XY plane. Each physics step reads the flow direction from a
 * ParabolaController, then spins a child "Rotation" transform, either toward the player's input
 * (stable) or in a spin direction it chooses itself (out of control). It then moves this object
 * and sets animator flags. Angular velocity, the accumulated z angle and the out-of-control flag
 * are state shared by the movement, animation and camera methods. Update picks a camera state from
 * the same flow and heading angle and keeps a per-state blend timer. Awake must find its child and
 * sibling objects by name before any update runs.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using Unity.Mathematics;

using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

using Cinemachine;

namespace brivatia
{
    public class FlightController : MonoBehaviour
    {
        private enum FLIGHT_CAMERA_STATE : int
        {
            STABLE,
            OUT_OF_CONTROL,
            EPIC,
            BEHIND,
            CANNON
        };

        //Movement speed variables
        public Vector3 m_ConstantVelocityDir; //The constant direction of our whirlywindy river of love
        /// <summary>
        /// Added directly to the position on every FixedUpdate, so it is a displacement per physics
        /// step, not per second.
        /// </summary>
        public Vector3 m_ForwardVelocity;
        public Vector3 m_LocalRotationPoint = new Vector3(0.63f, 0.16f, 0f); //The rotational pivot - will generally be center of body. no touch.
        public float m_Acceleration = 0.01f;
        public float m_MaxSpeed = 1f;
        public float m_InnerMovementSpeed = 0.1f; //the current movement speed towards constant velocity direction
        public float m_AngularAcceleration;
        /// <summary>
        /// Caps the size of m_AngularVelocity in degrees added to the z angle per physics step; it
        /// is also the divisor that normalises spin speed for animation and camera blending.
        /// </summary>
        public float m_AngularMaxSpeed;
        /// <summary>
        /// Tension and damping only act while the heading is within 35 degrees of the input
        /// direction.
        /// </summary>
        public float m_Tension = 0.16f;
        public float m_Damping = 0.3f;
        public float m_AngularDecelleration = 0.5f;
        /// <summary>
        /// Degrees per physics step; the sign gives the direction, with positive meaning
        /// counter-clockwise about +Z.
        /// </summary>
        private float m_AngularVelocity;
        //Rotation Variables
        private bool m_OutOfControlRotSet = false; //Has the current spin direction been set
        private bool m_ClockwiseOutOfControl = false; //Are we spinning clockwise
        /// <summary>
        /// Accumulated z angle in degrees; it is never wrapped, so it can grow past 360.
        /// </summary>
        float3 m_RotEulerAngle; //this is modified constantly 
        //Referenced Stuffs
        private Transform m_RotationChild;
        private Animator m_Animator;
        private CinemachineMixingCamera m_MixingCamera;
        //For camera lerps
        float m_CurrentLerpTime;
        public float m_StableCamLerpTime = 1f;
        public float m_EpicCamLerpTime = 1f;
        public float m_CannonCamLerpTime = 15f;
        /// <summary>
        /// Starts as STABLE, the first enum value.
        /// </summary>
        FLIGHT_CAMERA_STATE m_CameraState;

        private void Awake()
        {
            //Find constant dir, rotate constant dir transform accordingly
            m_RotationChild = transform.Find("Rotation");
            // This is the signed angle about +Z from the Rotation child's right axis to the flow
            // direction.
            float angle = Vector3.SignedAngle(Vector3.Normalize(m_RotationChild.right), m_ConstantVelocityDir.normalized, Vector3.forward);
            // Maps the angle into 0 to 360, so -90 becomes 270.
            if (angle < 0f) angle += 360f;
            // EulerXYZ takes radians, hence the conversion; only z rotation is applied, so the
            // object turns in its 2D plane.
            transform.localRotation = quaternion.EulerXYZ(new float3(0f, 0f, math.radians(angle)));

            // The child's spin starts at zero relative to the newly aligned parent.
            m_RotEulerAngle = new float3(0f, 0f, 0f);
            // Needs a first child holding the named model and a sibling named Flight_MixCam; if
            // either is missing, the GetComponent call on null throws.
            m_Animator = transform.GetChild(0).Find("mdl_chr_john_outdoor_WIP_physics_ANIMTESTER").GetComponent<Animator>();
            m_MixingCamera = transform.parent.Find("Flight_MixCam").GetComponent<CinemachineMixingCamera>();
        }

        void StableMovement(float3 playerInputDir)
        {
            AngularMomentum(playerInputDir);

            //Finally, new rot angle
            m_RotEulerAngle.z += m_AngularVelocity;

            // Clearing the flag ends the out-of-control phase, so the next loss of control picks a
            // fresh spin direction.
            if (m_OutOfControlRotSet)
                m_OutOfControlRotSet = false;
        }

        void AngularMomentum(float3 playerInputDir)
        {
            // Positive means the input lies counter-clockwise of the current heading.
            float directionAngle = Vector3.SignedAngle(Vector3.Normalize(m_RotationChild.right), Vector3.Normalize(playerInputDir), Vector3.forward);

            //Angular Acc
            m_AngularAcceleration = 0.04f;
            //Torque strength powah
            if (math.dot(m_ConstantVelocityDir.normalized, m_RotationChild.right) < math.dot(m_ConstantVelocityDir.normalized, Vector3.Normalize(playerInputDir))
                || math.sign(Vector3.SignedAngle(m_ConstantVelocityDir.normalized, m_RotationChild.right, Vector3.forward)) != math.sign(Vector3.SignedAngle(m_ConstantVelocityDir.normalized, Vector3.Normalize(playerInputDir), Vector3.forward)))
            {
                // The branch is taken when the input is better aligned with the flow than the
                // heading, or lies on the other side of the flow; the boost grows with alignment,
                // so dot 1 gives 0.065 and dot 0 gives 0.04.
                m_AngularAcceleration += math.dot(m_ConstantVelocityDir.normalized, m_RotationChild.right) * 0.025f;
            }
            else
            {
                // When turning away from the flow, the boost grows with misalignment, so dot 0.5
                // gives 0.04 + 0.02 = 0.06.
                m_AngularAcceleration += (1f - math.dot(m_ConstantVelocityDir.normalized, m_RotationChild.right)) * 0.04f;
            }

            // The magnitude is set above and the sign here, so acceleration always turns toward
            // the input.
            if (directionAngle < 0f) m_AngularAcceleration = -m_AngularAcceleration;

            m_AngularVelocity += m_AngularAcceleration;

            //Momentum towards
            if (Mathf.Abs(directionAngle) < 35f)
            {
                // Divides by m_AngularMaxSpeed, which is zero unless set in the inspector.
                m_AngularVelocity = m_AngularVelocity / m_AngularMaxSpeed * 20f;
                // A damping of 0.3 keeps 70 percent of the velocity each step.
                m_AngularVelocity *= 1f - m_Damping;//damping - resistance
                // The z terms cancel, so this adds directionAngle * m_Tension; for example, 20
                // degrees with tension 0.16 adds 3.2.
                m_AngularVelocity -= (m_RotEulerAngle.z - (m_RotEulerAngle.z + directionAngle)) * m_Tension; //tension - pullback force
            }

            //Override for epic shots
            float maxSpeed = m_AngularMaxSpeed;
            // In the BEHIND camera state, turning is held to 0.1 degrees per step whatever the
            // inspector cap is.
            if (m_CameraState == FLIGHT_CAMERA_STATE.BEHIND)
                maxSpeed = 0.1f;

            //Constrain Angular Vel
            if (Mathf.Abs(m_AngularVelocity) > maxSpeed)
                m_AngularVelocity = maxSpeed * math.sign(m_AngularVelocity);
        }

        void OutOfControlMovement(float playerDirToConstantVel)
        {
            //Set This Angle's Rotation
            if (!m_OutOfControlRotSet)
            {
                // The spin direction is chosen once per out-of-control phase: clockwise when the
                // flow lies clockwise of the heading.
                m_ClockwiseOutOfControl = Vector3.SignedAngle(m_RotationChild.right.normalized, m_ConstantVelocityDir.normalized, Vector3.forward) < 0f;
                m_OutOfControlRotSet = true;
            }

            //Angular Acc
            m_AngularAcceleration = 0.04f;

            //Same Rotational Direction
            if ((Vector3.SignedAngle(m_RotationChild.right.normalized, m_ConstantVelocityDir.normalized, Vector3.forward) < 0f && !m_ClockwiseOutOfControl) || (Vector3.SignedAngle(m_RotationChild.right.normalized, m_ConstantVelocityDir.normalized, Vector3.forward) > 0f && m_ClockwiseOutOfControl))
            {
                // With the flag set, acceleration is clockwise while the flow is counter-clockwise
                // of the heading and counter-clockwise otherwise; with the flag clear it is
                // mirrored, and an angle of exactly 0 falls to the second branch.
                m_AngularAcceleration += math.dot(m_ConstantVelocityDir.normalized, m_RotationChild.right) * 0.025f;

                if (m_ClockwiseOutOfControl) m_AngularAcceleration = -m_AngularAcceleration;
            }
            //Opposing Rotational Directions
            else
            {
                // The magnitude rises as the heading turns from the flow; at dot -1, pointing
                // straight against it, it is 0.04 + 0.08 = 0.12.
                m_AngularAcceleration += (1f - math.dot(m_ConstantVelocityDir.normalized, m_RotationChild.right)) * 0.04f;

                if (!m_ClockwiseOutOfControl) m_AngularAcceleration = -m_AngularAcceleration;
            }

            m_AngularVelocity += m_AngularAcceleration;

            //Constrain Angular Vel to set speed
            if (Mathf.Abs(m_AngularVelocity) > m_AngularMaxSpeed)
                m_AngularVelocity = m_AngularMaxSpeed * math.sign(m_AngularVelocity);

            //Draw Epicness rotation.
            m_RotEulerAngle.z += m_AngularVelocity;
        }

        void RearFacingMovement()
        {
        }

        void FixedUpdate()
        {
            // The flow direction is re-read every physics step from the ParabolaController on this
            // object at the current position.
            m_ConstantVelocityDir = transform.GetComponent<ParabolaController>().FindClosestDirection(transform.position);
            //Player Input
            float3 playerInput = new float3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"), 0f);
            //player direction relative to constant velocity direction
            float rotDir = Vector3.Angle(m_RotationChild.right.normalized, m_ConstantVelocityDir.normalized);

            //STABLE MOVEMENT
            if ((rotDir <= 80f && Vector3.SqrMagnitude(playerInput) > 0.1f) || m_CameraState == FLIGHT_CAMERA_STATE.BEHIND) StableMovement(playerInput);
            //OUT OF CONTROL
            else OutOfControlMovement(rotDir);

            //Apply Rotation
            m_RotationChild.localPosition = RotatePointAroundPivot(Vector3.zero, m_LocalRotationPoint, (Vector3)m_RotEulerAngle);
            m_RotationChild.localRotation = quaternion.EulerXYZ(math.radians(m_RotEulerAngle));

            // Movement and animation use the angle measured before this step's rotation was
            // applied.
            UpdateMovement(rotDir);
            UpdateFlyAnim(rotDir);
        }

        void Update()
        {
            // Recomputed here because Update and FixedUpdate run at different rates.
            float rotDir = Vector3.Angle(m_RotationChild.right.normalized, m_ConstantVelocityDir.normalized);

            //Handle camera transitions and calibration
            UpdateCameraModes(rotDir);
        }

        void UpdateMovement(float playerDirToConstantVel)
        {
            //DRAW MOVEMENT VELOCITY
            if (playerDirToConstantVel <= 80f && !m_OutOfControlRotSet)
            {
                // Speed scales with alignment: 60 degrees off gives dot 0.5, so half of
                // m_MaxSpeed; within 80 degrees it stays at least about 0.17 times m_MaxSpeed.
                float dot = math.dot(m_ConstantVelocityDir.normalized, m_RotationChild.right.normalized) * m_MaxSpeed;
                //new movevec
                m_ForwardVelocity.x = dot * math.dot(m_RotationChild.right.normalized, Vector3.right);
                m_ForwardVelocity.y = dot * math.dot(m_RotationChild.right.normalized, Vector3.up);
            } //going at random a little
            else
            {
                //new movevec
                m_ForwardVelocity.x = (m_ConstantVelocityDir.x * m_MaxSpeed * 0.3f) + (math.lerp(m_ForwardVelocity.x, Random.Range(-m_MaxSpeed, m_MaxSpeed), 0.1f) * 0.7f);
                m_ForwardVelocity.y = (m_ConstantVelocityDir.y * m_MaxSpeed * 0.3f) + (math.lerp(m_ForwardVelocity.y, Random.Range(-m_MaxSpeed, m_MaxSpeed), 0.1f) * 0.7f); ;
            }

            // The two-argument constructor sets z to 0, so any depth offset is lost every step.
            transform.position = new Vector3(transform.position.x + m_ForwardVelocity.x, transform.position.y + m_ForwardVelocity.y);
        }

        void UpdateFlyAnim(float playerDirToConstantVel)
        {
            m_Animator.SetBool("OutOfControl", m_OutOfControlRotSet);
            // At exactly 10 degrees both StableMove and ControlledFly are true.
            m_Animator.SetBool("StableMove", !m_OutOfControlRotSet && playerDirToConstantVel >= 10f && playerDirToConstantVel < 80f);
            m_Animator.SetBool("ControlledFly", !m_OutOfControlRotSet && playerDirToConstantVel <= 10f);
            // For example, 45 degrees gives 1.0; out of control the angle can reach 180, giving
            // 2.5.
            m_Animator.SetFloat("StableMoveSpeed", 0.5f + (playerDirToConstantVel / 90f));
            // Ranges from 0.5 at rest to 1.5 at the angular speed cap.
            m_Animator.SetFloat("OutOfControlSpeed", 0.5f + (math.abs(m_AngularVelocity) / m_AngularMaxSpeed));
        }

        void UpdateCameraModes(float playerDirToConstantVel)
        {
            if (Time.time <= m_CannonCamLerpTime)
            {
                // Fraction of the opening m_CannonCamLerpTime seconds of play time.
                float t = Time.time / m_CannonCamLerpTime;
                // Smootherstep 6t^5 - 15t^4 + 10t^3 eases from 0 to 1 with flat ends; t = 0.5 maps
                // to 0.5.
                t = t * t * t * (t * (6f * t - 15f) + 10f);
            }

            //take epic shot
            if (m_ConstantVelocityDir.y < 0)
            {
                // States are tried in priority order: flow moving down gives BEHIND, then out of
                // control, then a heading within 10 degrees gives EPIC, otherwise STABLE.
                if (m_CameraState != FLIGHT_CAMERA_STATE.BEHIND)
                {
                    m_CurrentLerpTime = 0f;
                    m_CameraState = FLIGHT_CAMERA_STATE.BEHIND;
                }
                m_CurrentLerpTime += Time.deltaTime;

                float t = m_CurrentLerpTime / m_EpicCamLerpTime;
                t = t * t * t * (t * (6f * t - 15f) + 10f);


            }
            //don't take epic shot, out of Out_Of_Control
            else if (m_OutOfControlRotSet)
            {
                if (m_CameraState != FLIGHT_CAMERA_STATE.OUT_OF_CONTROL)
                {
                    m_CurrentLerpTime = 0f;
                    m_CameraState = FLIGHT_CAMERA_STATE.OUT_OF_CONTROL;
                }

                // The out-of-control blend follows spin speed as a fraction of the cap rather than
                // elapsed time.
                float t = math.abs(m_AngularVelocity) / m_AngularMaxSpeed;
                t = t * t * t * (t * (6f * t - 15f) + 10f);


            }
            //don't take epic shot, not stable
            else if (playerDirToConstantVel <= 10f)
            {
                if (m_CameraState != FLIGHT_CAMERA_STATE.EPIC)
                {
                    m_CurrentLerpTime = 0f;
                    m_CameraState = FLIGHT_CAMERA_STATE.EPIC;
                }
                m_CurrentLerpTime += Time.deltaTime;

                float t = m_CurrentLerpTime / m_EpicCamLerpTime;
                t = t * t * t * (t * (6f * t - 15f) + 10f);
            }
            //stable
            else
            {
                if (m_CameraState != FLIGHT_CAMERA_STATE.STABLE)
                {
                    m_CurrentLerpTime = 0f;
                    m_CameraState = FLIGHT_CAMERA_STATE.STABLE;
                }
                m_CurrentLerpTime += Time.deltaTime;

                float t = m_CurrentLerpTime / m_StableCamLerpTime;
                t = t * t * t * (t * (6f * t - 15f) + 10f);
            }
        }

        Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 eulerAngle)
        {
            Vector3 dir = point - pivot; // get point direction relative to pivot
            dir = Quaternion.Euler(eulerAngle) * dir; // rotate it
            point = dir + pivot; // calculate rotated point
            return point; // return it
        }

        float DampenedSin(float t, float rate, float decay, float amp)
        {
            // t is clamped to [0, decay], so the wave stops at decay.
            t = Mathf.Max(0f, t);
            t = Mathf.Min(decay, t);
            // The envelope (t - decay)^2 / amp shrinks to zero at t = decay; for example, decay 2
            // and amp 4 give 1 at t = 0.
            return math.sin(rate * t) * (math.pow(t - decay, 2f) / amp);
        }
    }
}
