/*
 * Drives a hinged wheel from a character interaction. While the interaction is in use, its 0–1
 * value moves the joint spring's target angle; when idle, the target follows the wheel's real
 * angle. Update runs four steps in order: set the stick axis from last frame's rod and hinge
 * vectors, refresh the spring target and those vectors, place the handle and player beside the
 * rod, then blend the hands between high and low poses. Spring is a copy that is written back to
 * the joint every frame.
 */
using System;
using brivatia;

using UnityEngine;

public class DownedJetWheel : MonoBehaviour
{
    [Header("Interaction")]
    public CharacterItemInteraction01 Interaction;
    public Transform                  InteractionParent;
    
    [Header("Joint rotation")]
    public HingeJoint WheelJoint;
    public float      SetToAngleAtStart;
    
    [Header("Player position")]
    public float HandleDistanceAlongRod           = 0.8f;
    public float ShouldStandThisFarFromHandle     = 0.9f;
    public float PlayerMovementDamping            = 1.6f;
    
    public float VelocityMultiplier = 30f;
    
    public float SpringStrength = 700f;
    public float SpringDamper   = 55f;
    
    [Header("Hands")]
    public HandSettings LeftHand;
    public HandSettings RightHand;
    
    public Vector3 RodGeoIsAimedAlongLocalAxis = new Vector3(-1f, 0f, 0f);

    private JointSpring   Spring;
    private Vector3       RotationAxisInWorldspace;
    private Transform     Player;
    private bool          PlayerIsInitialized;
    private Vector3       PlayerPositionSmoothed;
    private Vector3       PlayerPositionSmoothedVelocity;
    private Vector3       TargetAngleAsWorldspaceVector;
    private bool          SetToAngleAtStartCompleted;

    private void Start()
    {
        // JointSpring is a struct, so this is a copy; changes reach the joint only through the
        // assignment in UpdateSpringTargetAngle.
        Spring = WheelJoint.spring;
        Spring.spring = SpringStrength;
        Spring.damper = SpringDamper;
    }
    
    private void Update()
    {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
        {
            return;
        }
        
        if (Interaction == null || WheelJoint == null)
        {
            return;
        }

        if (!PlayerIsInitialized)
        {
            if (AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity() == null)
            {
                return;
            }
            
            Player            = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
            PlayerIsInitialized = true;
        }
        if (!SetToAngleAtStartCompleted)
        {
            // Rotates the joint's transform once by SetToAngleAtStart degrees about its hinge axis
            // before any spring logic runs.
            WheelJoint.transform.Rotate(WheelJoint.axis * SetToAngleAtStart);
            SetToAngleAtStartCompleted = true;
        }


        UpdateStickAxis();
        UpdateSpringTargetAngle();
        RepositionInteractionAndPlayer();
        UpdateHandPosition();
    }
    
    void UpdateSpringTargetAngle() {
        if(Interaction.IsInUse) {
            WheelJoint.useSpring = true;

            if(Interaction.IsInUse) {
                // Centres the input on zero: 0.5 holds still, while 1 adds and 0 subtracts
                // VelocityMultiplier degrees per second, so 30 at a 0.02 s frame moves 0.6
                // degrees. The result is then clamped to 0–180.
                float valueToAdd = (Interaction.Get01Value() - 0.5f) * 2.0f * VelocityMultiplier * Time.deltaTime;
                float newTarget = WheelJoint.spring.targetPosition + valueToAdd;
                newTarget = Mathf.Clamp(newTarget, 0.0f, 180.0f);
                Spring.targetPosition = newTarget;
            }
        }
        else {
            WheelJoint.useSpring = false;
            float angle = WheelJoint.angle;
            angle = MathUtils.ClampAngle(angle, -90.0f, 270.0f);
            // While idle the target tracks the wheel's clamped angle, so the in-use branch starts
            // adding from where the wheel actually is.
            Spring.targetPosition = angle;
        }

        WheelJoint.spring = Spring;
        // Rotates the rod's local aim axis by the target angle about the hinge in the parent's
        // space, giving the handle's world direction.
        TargetAngleAsWorldspaceVector = WheelJoint.transform.parent.rotation   *
                                        Quaternion.AngleAxis(Spring.targetPosition, WheelJoint.axis)  *
                                        RodGeoIsAimedAlongLocalAxis;

        RotationAxisInWorldspace = WheelJoint.transform.TransformVector(WheelJoint.axis);
    }

    private void UpdateStickAxis()
    {
        // The cross product of hinge axis and rod direction is where the handle moves as the angle
        // grows; flattened against the camera view, it becomes the screen direction the stick is
        // read along.
        var xAxisScreenspace = Vector3.Cross(RotationAxisInWorldspace, TargetAngleAsWorldspaceVector);
        
        var xAxisOnScreen = Vector3.ProjectOnPlane(xAxisScreenspace, AppManager.MainCamera.transform.forward).normalized;

        Interaction.stickAxis = xAxisOnScreen;
    }

    void RepositionInteractionAndPlayer() {
        Vector3 newPosition = WheelJoint.transform.position + TargetAngleAsWorldspaceVector.normalized * HandleDistanceAlongRod;
        newPosition += RotationAxisInWorldspace.normalized * ShouldStandThisFarFromHandle;
        newPosition.y = WheelJoint.transform.position.y;
        
        InteractionParent.position = newPosition;
        Interaction.transform.rotation = Quaternion.LookRotation(AppManagerSomerville.singleton.inGameCamera.transform.forward, Vector3.up);

        Vector3 playerTransformTarget = new Vector3(newPosition.x, Player.position.y, newPosition.z);

        if (Interaction.IsInUse)
        {
            // The player is pulled only while the interaction is in use; otherwise the smoothing
            // state resets, so the next use starts with no leftover velocity.
            PlayerPositionSmoothed = Vector3.SmoothDamp(Player.position, playerTransformTarget, ref PlayerPositionSmoothedVelocity, PlayerMovementDamping);
            Player.transform.position = PlayerPositionSmoothed;
        }
        else
        {
            PlayerPositionSmoothed         = playerTransformTarget;
            PlayerPositionSmoothedVelocity = Vector3.zero;
        }
    }

    void UpdateHandPosition()
    {
        if (Interaction.IsInUse)
        {
            LeftHand .UpdatePosition(Spring.targetPosition);
            RightHand.UpdatePosition(Spring.targetPosition);
        }
    }

    private void OnValidate()
    {
        // Edits take effect at the next Update, where Spring is written to the joint.
        Spring.spring = SpringStrength;
        Spring.damper = SpringDamper;
    }

    [Serializable]
    public class HandSettings
    {
        public IKPoseTarget PoseTarget;
        
        public Transform PositionWhileHigh;
        public Transform PositionWhileLow;
        
        public Vector2 MovesDownWhenInRange;
        public Vector2 MovesUpWhenInRange;
        
        public bool  IsHigh       { get; set; }
        public float PositionLerp { get; set; }
        
        public float Speed                  = 1f;

        public void UpdatePosition(float currentTargetAngle)
        {
            // Two ranges give hysteresis: a high hand drops only strictly inside
            // MovesDownWhenInRange, a low hand rises only inside MovesUpWhenInRange, and elsewhere
            // it keeps its state.
            if (IsHigh)
            {
                if (currentTargetAngle > MovesDownWhenInRange.x && currentTargetAngle < MovesDownWhenInRange.y)
                {
                    IsHigh = false;
                }
            }
            else
            {
                if (currentTargetAngle > MovesUpWhenInRange.x && currentTargetAngle < MovesUpWhenInRange.y)
                {
                    IsHigh = true;
                }
            }

            if (IsHigh && PositionLerp < 1f)
            {
                // With Speed 1, a full swap between poses takes one second.
                PositionLerp = Mathf.Clamp01(PositionLerp + Speed * Time.deltaTime);
            }
            else if (!IsHigh && PositionLerp > 0f)
            {
                PositionLerp = Mathf.Clamp01(PositionLerp - Speed * Time.deltaTime);
            }

            PoseTarget.transform.localPosition = Vector3   .Lerp(PositionWhileLow.localPosition, PositionWhileHigh.localPosition, PositionLerp);
            PoseTarget.transform.localRotation = Quaternion.Slerp(PositionWhileLow.localRotation, PositionWhileHigh.localRotation, PositionLerp);
        }
    }
}
