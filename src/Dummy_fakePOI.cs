/*
 * Each frame picks a world-space point for the player to attend to and feeds its direction, seen
 * from a point near the upper torso, to the LeftRight and UpDown animator floats. The torso point
 * is computed first because both target modes build on it. The action field then chooses between
 * steering the target with the right stick and triggers, or placing it from obstacle and ledge
 * values the animator already holds.
 */
using brivatia;
using UnityEngine;

public class Dummy_fakePOI : MonoBehaviour
{
    public enum POIAction { Input, Ledges }
    
    [SerializeField]
    private POIAction action = POIAction.Ledges;
    
    private bool initialized;
    
    private Transform johnTransform;
    private StateDrivenCharacterBase johnState;
    private Animator johnAnimator;
    
    private float forwardBack, leftRight, upDown;

    private Vector2 animVector;
    
    private Vector3 targetPos, topSpinePos, dirTowardsTarget;
    
    private float currentObstacleDist, currentObstacleHeight, currentLedgeHeight, currentLedgeDist;

    public void Initialize() {
        johnTransform = AppManagerSomerville.singleton.gameSettings.TryGetPlayerEntity().transform;
        johnState = AppManagerSomerville.singleton.gameSettings.stateDrivenCharacterBase;
        johnAnimator = johnState.ikManager.owningAnimator;
        
        initialized = true;
    }

    private void Update() {
        if (!AppManagerSomerville.IsGameAndMainPlayerReady)
            return;
        
        if (!initialized)
            Initialize();
        
        topSpinePos = ComputeTorsoLean();

        switch (action) {
            case POIAction.Input: ControllablePOI(); break;
            case POIAction.Ledges: LedgesDetectionPOI(); break;
            default: Debug.LogWarning("Warning. No POI Action Selected"); break;
        }

        UpdateAnimator();
    }

    /// <summary>
    /// The right stick moves the target right and forward of the torso point; the left trigger
    /// lowers it and the right trigger raises it by the raw trigger amount.
    /// </summary>
    private void ControllablePOI() {

        Vector2 rightStickInput = GetRightStickInput();
        
        Vector2 rtb;
        rtb.x = -GetLeftTrigger(); rtb.y = GetRightTrigger();

        targetPos = topSpinePos +
                    johnTransform.right * rightStickInput.x +
                    johnTransform.forward * rightStickInput.y +
                    johnTransform.up * rtb.x + 
                    johnTransform.up * rtb.y;
    }
    
    /// <summary>
    /// Chooses by vertical_speed: rising above 0.1 aims at the torso point, which zeroes both
    /// outputs; within ±0.1 it checks obstacles, then ledges; anything else, including exactly 0.1
    /// or -0.1, aims at the feet.
    /// </summary>
    private void LedgesDetectionPOI() {
        
        var verticalSpeed = johnAnimator.GetFloat("vertical_speed");
        currentObstacleDist = johnAnimator.GetFloat("obstacle_distance");
        currentObstacleHeight = johnAnimator.GetFloat("obstacle_height");
        currentLedgeDist = johnAnimator.GetFloat("ledge_distance");
        currentLedgeHeight = johnAnimator.GetFloat("ledge_height");

        if (verticalSpeed > 0.1f) {
            targetPos = topSpinePos;
            return;
        }
            
        if (verticalSpeed < 0.1f && verticalSpeed > -0.1f) {
            Vector3 dirVectorWS;

            // Distances of 100 or more skip a branch. An obstacle of height 0.1 or less sends the
            // target two units behind and one unit left of the torso point.
            if (currentObstacleDist < 100f) {
                if (currentObstacleHeight > 0.1f) {
                    // Measured from the feet: distance 1 and height 0.8 put the target one unit
                    // ahead and 0.8 up.
                    dirVectorWS = johnTransform.forward * currentObstacleDist + johnTransform.up * currentObstacleHeight;
                    targetPos = johnTransform.position + dirVectorWS;
                    return;
                }
                targetPos = topSpinePos + johnTransform.forward * -2f + (-johnTransform.right);
                return;
            }
            
            if (currentLedgeDist < 100f) {
                dirVectorWS = johnTransform.forward * currentLedgeDist;
                targetPos = johnTransform.position + dirVectorWS;
                return;
            }
        targetPos = topSpinePos;
        return;
        }
        
        targetPos = johnTransform.position;
    }
    
    /// <summary>
    /// Blends four local offsets by forward speed and crouch; Lerp clamps t, so the +0.3 and +0.2
    /// biases keep some blend even at zero input. With forward_speed and crouch_amount both 0, the
    /// bottom point is (0, 0.75, 0.575), the top is (0, 1.6, 0) and the result is (0, 1.43, 0.115);
    /// crouch_amount of 0.8 or more lands fully on the bottom point.
    /// </summary>
    private Vector3 ComputeTorsoLean() {
        var verticalSpeed = johnAnimator.GetFloat("vertical_speed");
        var crouchValue = johnAnimator.GetFloat("crouch_amount");
        var forwardSpeed = johnAnimator.GetFloat("forward_speed");

        Vector3 topNoCrouch = new Vector3(0, 1.6f, 0);
        
        Vector3 topCrouch = new Vector3(0, 1.6f, 0.75f);
        
        Vector3 bottomNoCrouch = new Vector3(0, 0.75f, 0.5f);
        
        Vector3 bottomCrouch = new Vector3(0, 0.75f, 0.75f);
        
        Vector3 posVectorBottom = Vector3.Lerp(bottomNoCrouch, bottomCrouch, forwardSpeed + 0.3f);
        
        Vector3 posVectorTop = Vector3.Lerp(topNoCrouch, topCrouch, forwardSpeed);
        
        Vector3 posVector = Vector3.Lerp(posVectorTop, posVectorBottom, crouchValue + 0.2f);

        return johnTransform.position + johnTransform.right * posVector.x + johnTransform.up * posVector.y + johnTransform.forward * posVector.z;
    }
    
    /// <summary>
    /// Dot products with the player's unit axes give the target's offset as local right, forward
    /// and up components; forwardBack is used only for the gizmo colour.
    /// </summary>
    private void UpdateAnimator() {
        
        dirTowardsTarget = targetPos - topSpinePos;
        
        leftRight = Vector3.Dot(johnTransform.right, dirTowardsTarget);
        forwardBack = Vector3.Dot(johnTransform.forward, dirTowardsTarget);
        upDown = Vector3.Dot(johnTransform.up, dirTowardsTarget);
        
        animVector.x = leftRight;
        animVector.y = upDown;

        johnAnimator.SetFloat("LeftRight", animVector.x);
        johnAnimator.SetFloat("UpDown", animVector.y);
    }
    
    private Vector3 GetRightStickInput()
    {
        Vector3 rightStick = default(Vector3);

        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
            InputControllerSomerville.eControlType.SecondaryHorizontal, out rightStick.x, InputControllerSomerville.eTrigger.OnHeld);

        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
            InputControllerSomerville.eControlType.SecondaryVertical, out rightStick.y, InputControllerSomerville.eTrigger.OnHeld);
        
        return rightStick;
    }
    
    private float GetRightTrigger()
    {
        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
            InputControllerSomerville.eControlType.ContextActionSecondaryCharge, out var rt, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        
        return rt;
    }
    private float GetLeftTrigger()
    {
        AppManagerSomerville.singleton.inputControllerManager.currentInputController.GetInput(
            InputControllerSomerville.eControlType.ContextActionPrimaryCharge, out var lt, InputControllerSomerville.eTrigger.OnFrameWeWerePressedOnly);
        
        return lt;
    }
    
    /// <summary>
    /// In play mode, draws a ray from the torso point to the target and a small sphere at the
    /// target, green when the target is ahead and red otherwise.
    /// </summary>
    void OnDrawGizmos() { var dotProduct = forwardBack;

        if (Application.isPlaying) {
            if (dotProduct > 0) {
                Gizmos.color = Color.green;
                Gizmos.DrawRay(topSpinePos, dirTowardsTarget);
                Gizmos.DrawSphere(targetPos, 0.05f);
            }
            else {
                Gizmos.color = Color.red;
                Gizmos.DrawRay(topSpinePos, dirTowardsTarget);
                Gizmos.DrawSphere(targetPos, 0.05f);
            }
        }
    }
}
